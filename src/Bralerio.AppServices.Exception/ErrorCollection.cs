using System.Collections.Generic;

namespace Bralerio.AppServices.Exception
{
    public class ErrorCollection : List<Error>
    {
        /// <summary>
        /// Adds the message a procedure returned as an error; an empty message is no error.
        /// </summary>
        public void Add(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Add(new Error(ErrorTypes.Error, SeverityTypes.Error, 0, "", message));
            }
        }

        /// <summary>
        /// The errors of the given type or graver.
        /// </summary>
        public ErrorCollection Filter(ErrorTypes errorType)
        {
            ErrorCollection errors = new ErrorCollection();
            errors.AddRange(FindAll(delegate(Error error) { return error.ErrorType >= errorType; }));
            return errors;
        }
    }
}
