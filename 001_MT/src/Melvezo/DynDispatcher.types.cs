namespace Melvezo
{
}
