namespace SeldeVo.DataList
{
    /// <summary>
    /// Parameter group of the data list: single parameters by ID in Parameters, indexed ones by
    /// index and ID in ChParameters.
    /// </summary>
    public class Domain
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public Parameters Parameters { get; } = new Parameters();
        public ChParameters ChParameters { get; } = new ChParameters();
    }
}
