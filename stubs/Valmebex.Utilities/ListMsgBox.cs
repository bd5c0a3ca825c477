// Stand-in for the maker's utilities library (Valmebex.Utilities): a window that lists messages.
using System.Windows.Forms;

namespace Valmebex.Utilities
{
    /// <summary>
    /// A window with a title and a list of messages.
    /// </summary>
    public class ListMsgBox : Form
    {
        private readonly ListBox m_List = new ListBox { Dock = DockStyle.Fill };

        /// <summary>
        /// Creates an empty list; where <paramref name="hideOnClose"/>, closing it only hides it.
        /// </summary>
        public ListMsgBox(bool hideOnClose, string title)
        {
            Text = title;
            Controls.Add(m_List);
            if (hideOnClose)
            {
                FormClosing += (sender, e) =>
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        Hide();
                    }
                };
            }
        }

        public ListMsgBox(string[] messages, string title)
            : this(false, title)
        {
            foreach (string message in messages)
            {
                AddMsg(message);
            }
        }

        /// <summary>
        /// Gets the messages listed.
        /// </summary>
        public ListBox.ObjectCollection Messages
        {
            get { return m_List.Items; }
        }

        public void AddMsg(string message)
        {
            m_List.Items.Add(message);
        }
    }
}
