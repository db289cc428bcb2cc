using System;
using System.IO;
using System.Linq;
using Xunit;

// The engine stand-in's frame loop, time and singletons are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoggingTests
{
	// Lines that print the message itself; with App alive, its log handler echoes each error as [Global].
	private static int Count(string text, string part)
	{
		return text.Split('\n').Count(line => line.Contains(part) && !line.Contains("[Global]"));
	}

	[Fact]
	public void ErrorStandsInTheReportAndIsPrintedOnlyWhileConsoleSinksAreOn()
	{
		var console = new StringWriter();
		var old = Console.Out;
		Console.SetOut(console);
		try
		{
			zalleZo.removeConsoleLoggers();
			zalleZo.Error("LoggingTests", "before-consoles");
			Assert.Contains(zalleZoHolder.Logs(), line => line.StartsWith("[ERROR]") && line.EndsWith("[LoggingTests] before-consoles"));
			Assert.Equal(0, Count(console.ToString(), "before-consoles"));

			zalleZo.addConsoleLoggers();
			zalleZo.Error("LoggingTests", "with-consoles");
			Assert.Equal(1, Count(console.ToString(), "with-consoles"));

			zalleZo.removeConsoleLoggers();
			zalleZo.Error("LoggingTests", "after-consoles");
			Assert.Equal(0, Count(console.ToString(), "after-consoles"));
		}
		finally
		{
			zalleZo.removeConsoleLoggers();
			Console.SetOut(old);
		}
	}
}
