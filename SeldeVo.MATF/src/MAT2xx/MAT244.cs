namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// MAT244: four antennas.
    /// </summary>
    public class MAT244 : MAT2xx
    {
        public MAT244()
        {
            _mainProc = new TIProc(this, Device.MAT244, 4);
            InitProcessor();
        }
    }
}
