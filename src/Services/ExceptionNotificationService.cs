using System;
using System.IO;
using System.Text;

namespace Elvavex.Web.Services
{
    public class ExceptionNotificationService : TextWriter, IExceptionNotificationService
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
        
        public event EventHandler<string> OnException;

        private TextWriter _decorated;

        /// <summary>
        /// Replaces the process-wide error writer on construction; creating a second instance
        /// chains writers.
        /// </summary>
        public ExceptionNotificationService()
        {
            _decorated = Console.Error;
            Console.SetError(this);
        }

        /// <summary>
        /// WriteLine(string) and Write(string) raise the event; other Write overloads fall back to
        /// TextWriter defaults, which end in Write(char): passed on to the original writer, no event.
        /// </summary>
        public override void WriteLine(string value)
        {
            OnException?.Invoke(this, value);
            _decorated.WriteLine(value);
        }

        public override void Write(string value)
        {
            OnException?.Invoke(this, value);
            _decorated.Write(value);
        }

        public override void Write(char value)
        {
            _decorated.Write(value);
        }
    }
}
