/*
 * Holds a lookup pair of an integer code and a text caption through two plain get/set properties
 * with no checks; they start at their defaults, 0 and null.
 */
namespace Telnetix.Kotor
{
    /// <summary>Represents a lookup item made of a code and a caption</summary>
    public class Operation
    {
        private int _code;
        /// <summary>
        /// code
        /// </summary>
        public int Code
        {
            get { return this._code; }
            set { this._code = value; }
        }
        private string _caption;
        /// <summary>
        /// caption
        /// </summary>
        public string Caption
        {
            get { return this._caption; }
            set { this._caption = value; }
        }
    }
}
