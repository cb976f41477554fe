/*
 * Carries one error message from an encoder or a file collection to ErrorOccurred subscribers; the
 * message is set once at construction and is read-only afterwards.
 */
using System;

namespace MicroVideo.EncoderControl
{
    public class EncoderErrorOccurredEventArgs : EventArgs
    {
        private string _errorMsg;

        public string ErrorMessage
        {
            get
            {
                return _errorMsg;
            }
        }

        public EncoderErrorOccurredEventArgs(string ErrorMessage)
        {
            this._errorMsg = ErrorMessage;
        }
    }
}
