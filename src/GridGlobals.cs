namespace Dorleno
{
}
