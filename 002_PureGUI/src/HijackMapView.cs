using UnityEngine;

namespace Hijack
{
	/// <summary>
	/// The map view of the hijack mode, which App instantiates from the "HijackMapView" prefab.
	/// In offline mode no battle room is joined on the SmartFox server.
	/// </summary>
	public class HijackMapView : MonoBehaviour
	{
		public static bool OfflineMode;

		public int BattleId;
	}
}
