using System.Runtime.CompilerServices;

// MTP60 (part 011) is of the same transmitter family and builds on these data classes.
[assembly: InternalsVisibleTo("SeldeVo.MTP60")]
