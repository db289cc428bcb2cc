/*
 * Touches the command center named in the screen dump, then clicks the shop button, checking that
 * each form opens.
 */
using System.Linq;
using Xunit;

[Collection("EngineHost")]
public class StartLinesTests
{
	[Fact]
	public void ATouchOnTheCommandCenterSelectsItAndTheShopButtonsCallOpensTheShop()
	{
		using (var s = new Session("start-lines"))
		{
			s.Run(2);
			// The second space-separated field of the command center's screen line is used as the
			// touch target.
			string cc = Host.Screen().Split('\n').First(line => line.Contains(" CommandCenterBuilderMapObject ")).Split(' ')[1];
			s.Line("touch " + cc);
			s.Run(1);
			Assert.Contains("UIFormSelectedObject(Clone)", Host.Screen());
			s.Line("call UIFormShopButton.ButtonClicked");
			s.Run(1);
			Assert.Contains("UIFormShop(Clone)", Host.Screen());
		}
	}
}
