// Stand-in for java.lang.Runnable from Java's class library, with the members this library calls.
namespace java.lang
{
	public interface Runnable
	{
		void run();
	}
}
