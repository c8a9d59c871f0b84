namespace SeldeVo.DataList
{
}
