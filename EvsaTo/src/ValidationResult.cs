/*
 * Immutable-to-callers outcome object: a success or error flag, a message, and optionally the
 * exception behind an error.
 */
using System;

namespace EvsaTo
{
    public sealed class ValidationResult
    {
        public enum ValidationResults
        {
            Success,
            Error
        }

        /// <summary>
        /// Private so instances come only from the static factories; the internal setters still
        /// allow changes within the assembly.
        /// </summary>
        private ValidationResult()
        {

        }

        public static ValidationResult Success()
        {
            // The message is empty rather than null.
            return Success(string.Empty);
        }

        public static ValidationResult Success(string message)
        {
            return new ValidationResult
            {
                Result  = ValidationResults.Success,
                Message = message
            };
        }

        public static ValidationResult Error(string message)
        {
            return new ValidationResult
            {
                Result  = ValidationResults.Error,
                Message = message,
            };
        }

        public static ValidationResult Error(Exception exception)
        {
            // Message is copied from the exception, which is also kept; the other factories leave
            // Exception null.
            return new ValidationResult
            {
                Result    = ValidationResults.Error,
                Message   = exception.Message,
                Exception = exception
            };
        }

        public ValidationResults Result { get; internal set; }

        public string Message { get; internal set; }

        public Exception Exception { get; internal set; }
    }
}
