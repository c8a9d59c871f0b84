namespace SeldeVo.MRK920 { public class Rx { public class RdChData {} } }
