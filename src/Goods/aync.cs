/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Dorleno.Goods;
public class aync
{
    public aync()
    {
    }
}
