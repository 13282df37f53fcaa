namespace SBMessages
{
    using System;
    using SBUtils;
    using SBCryptoProv;

    /// <summary>
    /// Base of the message classes: the crypto provider manager they work through, the text of
    /// the last error and the progress event the operations report to.
    /// </summary>
    public class TElMessageProcessor : TSBDisposableBase
    {
        protected TElCustomCryptoProviderManager FCryptoProviderManager;

        protected string FErrorInfo;

        protected TSBProgressEvent FOnProgress;

        public TElMessageProcessor() : base()
        {
            FErrorInfo = "";
        }

        /// <summary>
        /// Passes a cipher's progress on to OnProgress; a handler may cancel through Cancel.
        /// </summary>
        protected void HandleProgress(object Sender, long Total, long Current, ref bool Cancel)
        {
            Cancel = false;
            if (FOnProgress != null)
            {
                FOnProgress(this, Total, Current, ref Cancel);
            }
        }

        public string ErrorInfo { get { return FErrorInfo; } }

        public TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { FCryptoProviderManager = value; } }

        public event TSBProgressEvent OnProgress { add { FOnProgress += value; } remove { FOnProgress -= value; } }
    }
}
