using System;

namespace ixsaLia.SigCapture
{
    /// <summary>
    /// Event for Completion of signing of a document
    /// </summary>
    public class SignCompleteArgs : System.EventArgs
    {
        /// <summary>
        /// Defaults to 1 for every new instance; a handler sees 1 unless the raiser assigns another
        /// status first.
        /// </summary>
        public int SignStatus = 1;

        #region Constructor(s)

        public SignCompleteArgs()
        {
            return;
        }

        #endregion Constructor(s)

    }  // end of public class SignCompleteArgs : EventArgs

    /// <summary>
    /// Handlers get the sender and the args instance, so they can read SignStatus.
    /// </summary>
    public delegate void SignCompletHander(object sender, SignCompleteArgs signArgs);
}
