/*
 * Records one problem: its message, an optional code, a severity level and the exception it came
 * from, all settable only inside the class. When log is true, each constructor writes a log4net
 * entry for the new violation: the message-and-code and exception constructors log at Error, and
 * those that take a level log at Warn. Constructors without a level argument leave the level
 * Unspecified. Those without a code leave Code null, except the exception-only constructor, which
 * uses the exception's HResult. ToJsonObject builds the shape that ToJson serializes.
 */
using BrineLia.Common.Enum;
using BrineLia.Common.Extensions;
using BrineLia.Common.Helper;
using log4net;

namespace BrineLia.Common.ExtendedResult
{
    public class Violation
    {
        public string Code { get; private set; }

        public string Message { get; private set; }

        public ViolationLevel ViolationLevel { get; private set; }

        public System.Exception Exception { get; private set; }

        /// <summary>
        /// Chains into the level constructor, so the entry is logged as a warning and Code stays
        /// null.
        /// </summary>
        public Violation(string message, bool log = true) : this(message, ViolationLevel.Unspecified, log)
        {
        }

        public Violation(string message, string code, bool log = true)
        {
            if (log)
            {
                // Logged at Error, yet ViolationLevel stays Unspecified.
                LogManager.GetLogger(GetType()).Error($"Message\n{message}\nCode\n{code}");
            }

            Message = message;
            Code = code;
        }

        public Violation(System.Exception exception, bool log = true)
        {
            if (log)
            {
                // Logs the full debug text, including every inner exception.
                LogManager.GetLogger(GetType()).Error(exception.ToStringDebug());
            }
            Exception = exception;
            Message = exception.Message;
            // HResult is written in decimal, so 0x80131500 becomes "-2146233088".
            Code = exception.HResult.ToString();
        }

        public Violation(System.Exception exception, string code, bool log = true)
        {
            if (log)
            {
                LogManager.GetLogger(GetType()).Error(exception.ToStringDebug());
            }
            Exception = exception;
            Message = exception.Message;
            Code = code;
        }

        public Violation(string message, ViolationLevel violationLevel, bool log = true)
        {
            if (log)
            {
                // The Warn entry holds the message only; neither the level nor the code is
                // written.
                LogManager.GetLogger(GetType()).Warn($"Message: {message}");
            }

            Message = message;
            ViolationLevel = violationLevel;
        }

        public Violation(string message, string code, ViolationLevel violationLevel, bool log = true)
        {
            if (log)
            {
                LogManager.GetLogger(GetType()).Warn($"Message: {message}");
            }

            Message = message;
            Code = code;
            ViolationLevel = violationLevel;
        }

        public override string ToString()
        {
            return Message;
        }

        public string ToJson()
        {
            return ToJsonObject().ConvertToJson();
        }

        public object ToJsonObject()
        {
            // The Exception member exists only for violations built from an exception, so the JSON
            // has two shapes.
            if (Exception != null)
            {
                // Nests the exception's own object form, inner exceptions included, rather than a
                // JSON string.
                var exception = Exception.ToJsonObject();
                return new
                {
                    Code = Code,
                    Message = Message,
                    ViolationLevel = ViolationLevel,
                    Exception = exception
                };
            }
            else
            {
                return new
                {
                    Code = Code,
                    Message = Message,
                    ViolationLevel = ViolationLevel
                };
            }
        }
    }
}
