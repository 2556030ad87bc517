namespace RngEngine.GameEngine
{
    /// <summary>
    /// Result of one spin.
    /// </summary>
    public class RngResponse
    {
        public LinePayout[] LinePayouts;    // list of winning lines
        public decimal TotalWin;            // total amount won
        /// <summary>
        /// Indexed [column][row].
        /// </summary>
        public int[][] Matrix;              // the whole matrix with this request's picked values
    }
}
