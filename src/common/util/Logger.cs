namespace bambino.common.util
{
	public class Logger
	{
		/// <summary>
		/// Reports an error the program can't go on from.
		/// </summary>
		public static void fatal(string message)
		{
			System.Console.Error.WriteLine("FATAL: " + message);
		}
	}
}
