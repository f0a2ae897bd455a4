namespace Dorleno
{
    /// <summary>
    /// Class to hold a Document ID and Number
    /// </summary>
    public class DocumentToken
    {
        /// <summary>
        /// Number starts empty so a token never carries a null number.
        /// </summary>
        public int ID;
        public string Number = "";
    }
}
