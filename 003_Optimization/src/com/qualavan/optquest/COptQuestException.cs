namespace com.qualavan.optquest
{
    /// <summary>
    /// An OptQuest error: its error number, and for an expression the parser's error code and the fragment it stopped at.
    /// </summary>
    public class COptQuestException : System.Exception
    {
        private int errorNumber;
        private int errorCode;
        private string errorFragment;

        public COptQuestException(int errorNumber) : base(errorNumber.ToString())
        {
            this.errorNumber = errorNumber;
        }

        public COptQuestException(int errorNumber, string message) : base(message)
        {
            this.errorNumber = errorNumber;
        }

        public COptQuestException(int errorNumber, int errorCode, string errorFragment) : base(errorNumber + " (" + errorCode + "): " + errorFragment)
        {
            this.errorNumber = errorNumber;
            this.errorCode = errorCode;
            this.errorFragment = errorFragment;
        }

        public virtual int ErrorNumber()
        {
            return errorNumber;
        }

        public virtual int GetErrorCode()
        {
            return errorCode;
        }

        public virtual string GetErrorFragment()
        {
            return errorFragment;
        }
    }
}
