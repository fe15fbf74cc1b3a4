/*
 * Signals a failed register operation on a grabber and tags the failure with an IssueReport kind.
 * The kind survives serialization under the "Issue" key, which GetObjectData writes and the
 * serialization constructor reads back.
 */
using System;
using System.Runtime.Serialization;

namespace Ralveto.Drivers.Grabbers
{
    [Serializable()]
    public class RegisterOperationException : Exception, ISerializable
    {

        public enum IssueReport
        {
            NoLink,
            Timeout,
            SystemError
        }

        private IssueReport _issue;

        public RegisterOperationException()
        {
            _issue = IssueReport.SystemError;
        }

        /// <summary>
        /// Leaves Issue at its default, NoLink, the enum's zero value, whereas the parameterless
        /// constructor sets SystemError.
        /// </summary>
        public RegisterOperationException(string msg)
            : base(msg)
        {
        }

        public RegisterOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Issue = (IssueReport)info.GetValue("Issue", typeof(IssueReport));
        }

        public IssueReport Issue
        {
            set { _issue = value; }
            get { return _issue; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Issue", this.Issue, typeof(IssueReport));
            base.GetObjectData(info, context);
        }
    }
}
