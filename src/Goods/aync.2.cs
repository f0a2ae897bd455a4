/*
 * Declares an empty class aync with only a parameterless constructor.
 */
namespace Dorleno.Goods;

public class aync
	{
	public aync()
		{
		}
	}
