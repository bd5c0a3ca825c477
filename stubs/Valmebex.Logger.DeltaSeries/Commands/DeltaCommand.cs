// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): a logger command, an ordered list of fields with a text form.
using System;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The forms a command is written in.
    /// </summary>
    public enum CommandFormat
    {
        /// <summary>As sent to the logger: the send prefix, the code, '=' and the fields separated by commas.</summary>
        String,
        /// <summary>As the logger answers: the same with the receive prefix.</summary>
        Response,
        /// <summary>A request to read the command back: the send prefix, the code and '?'.</summary>
        Read,
        /// <summary>As sent, for a channel's command, with only the changed fields: the others are left empty and
        /// the logger keeps its values for them; this library's text carries no address.</summary>
        Channel,
        /// <summary>As sent, without an address; this library's text carries none.</summary>
        NoAddress,
        /// <summary>As sent, whatever the logger's revision and address; this library's text carries neither.</summary>
        IgnoreRevisionAndAddress,
    }

    /// <summary>
    /// A logger command: "#CODE=field,field,..." as sent, "dCODE=field,field,..." as answered.
    /// </summary>
    public abstract class DeltaCommand
    {
        private readonly FieldCollection m_Fields = new FieldCollection();

        protected DeltaCommand(string code, string sendPrefix, string receivePrefix)
        {
            CommandPrefix = code;
            SendPrefix = sendPrefix;
            ReceivePrefix = receivePrefix;
        }

        /// <summary>
        /// Gets the command's code.
        /// </summary>
        public string CommandPrefix { get; private set; }

        public string SendPrefix { get; private set; }

        public string ReceivePrefix { get; private set; }

        /// <summary>
        /// Gets the fields in the order of the text form.
        /// </summary>
        public FieldCollection Fields
        {
            get { return m_Fields; }
        }

        /// <summary>
        /// Gets whether any field differs from what the logger holds.
        /// </summary>
        public bool HasChanges
        {
            get { return m_Fields.Any(f => f.IsChanged); }
        }

        /// <summary>
        /// Adds a field at the end of the text form.
        /// </summary>
        protected TField Add<TField>(TField field) where TField : FieldBase
        {
            m_Fields.Add(field);
            return field;
        }

        public void AcceptChanges()
        {
            foreach (FieldBase field in m_Fields)
            {
                field.AcceptChanges();
            }
        }

        public void RejectChanges()
        {
            foreach (FieldBase field in m_Fields)
            {
                field.RejectChanges();
            }
        }

        /// <summary>
        /// Reads the fields from the command's text in either form; false where the text is of another command
        /// or a field is not valid.
        /// </summary>
        public virtual bool Parse(string text)
        {
            string body = text.Trim();
            if (body.StartsWith(ReceivePrefix, StringComparison.Ordinal))
            {
                body = body.Substring(ReceivePrefix.Length);
            }
            else if (body.StartsWith(SendPrefix, StringComparison.Ordinal))
            {
                body = body.Substring(SendPrefix.Length);
            }
            else
            {
                return false;
            }
            if (!body.StartsWith(CommandPrefix + "=", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string[] values = body.Substring(CommandPrefix.Length + 1).Split(',');
            for (int i = 0; i < m_Fields.Count; i++)
            {
                if (!m_Fields[i].Parse(i < values.Length ? values[i] : string.Empty))
                {
                    return false;
                }
            }
            return true;
        }

        public string ToString(CommandFormat format)
        {
            if (format == CommandFormat.Read)
            {
                return SendPrefix + CommandPrefix + "?";
            }
            string prefix = format == CommandFormat.Response ? ReceivePrefix : SendPrefix;
            return prefix + CommandPrefix + "=" + string.Join(",", m_Fields.Select(f =>
                format == CommandFormat.Channel && !f.IsChanged ? string.Empty : f.ToString(false)));
        }

        public override string ToString()
        {
            return ToString(CommandFormat.String);
        }
    }
}
