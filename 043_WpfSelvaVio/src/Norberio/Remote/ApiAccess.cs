namespace Norberio.Remote
{
}
