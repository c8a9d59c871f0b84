namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// MAT288: eight antennas, switched to the outputs as the matrix configuration sets.
    /// </summary>
    public class MAT288 : MAT2xx
    {
        public MAT288()
        {
            _mainProc = new Proc288(this);
            InitProcessor();
        }
    }
}
