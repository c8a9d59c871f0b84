/*
 * Alarm pairs a numeric code with a text description.
 */
namespace SeldeVo
{
    public class Alarm
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }
}
