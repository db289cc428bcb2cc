/*
 * Shows the current squad badge as two generated icons, one under each badge anchor transform. The
 * app state decides where the badge comes from. OnEnable calls ResetBadge, which rebuilds the
 * icons only when the badge differs from the one last shown. OnDisable destroys the icons. The
 * static ResetCcSquadBadgeEffect lets map code ask the command center's component to refresh.
 */
using UnityEngine;

public class CC_SquadBadgeEffect : MonoBehaviour
{
public Transform BageTransformR;
public Transform BageTransformL;
private const float ICON_SCALE_FACTOR = 0.012f;
private const float ICON_OFFSET_FACTOR = -0.1f;
private bool m_badgeIconsIsCreated;
private GameObject m_badgeIconR;
private GameObject m_badgeIconL;
/// <summary>
/// Holds the result of CreateCloneBage for the badge last shown; null when no icons are shown,
/// which forces the next ResetBadge to rebuild.
/// </summary>
private SyncData.Badge m_currentBadge;

private void OnEnable()
{
ResetBadge();
}

private void OnDisable()
{
ClearBadgeObjects();
}

private void ResetBadge()
{
SyncData.Badge currentSquadBadge = null;
// Battle and Replay both use the defender's badge; any other state leaves the badge null, and the
// icons are then cleared.
switch (MonoSingleton<App>.get.AppState)
{
case AppState.Builder:
if (ClassSingleton<LibModel>.get.squadId != 0 && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
{
currentSquadBadge = ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge;
}
break;
case AppState.Visit:
if (MonoSingleton<UserInfo>.get.visitSquadBadge != null)
{
currentSquadBadge = MonoSingleton<UserInfo>.get.visitSquadBadge;
}
break;
case AppState.Battle:
case AppState.Replay:
if (ClassSingleton<LibModel>.get.GetDefenderSquadBadge() != null)
{
currentSquadBadge = ClassSingleton<LibModel>.get.GetDefenderSquadBadge();
}
break;
default:
break;
}
if (currentSquadBadge != null)
{
// An equal badge keeps the existing icons, so repeated enables do not recreate objects.
if (m_currentBadge == null || !(currentSquadBadge.Equals(m_currentBadge)))
{
ClearBadgeObjects();
m_currentBadge = SyncData.Badge.CreateCloneBage(currentSquadBadge);
CreateAndPrepareBadgeIcon(ref m_badgeIconL, currentSquadBadge, true);
CreateAndPrepareBadgeIcon(ref m_badgeIconR, currentSquadBadge, false);
m_badgeIconsIsCreated = true;
}
}
else
{
ClearBadgeObjects();
}
}

private void ClearBadgeObjects()
{
// Cleared even when no icons exist, so the next ResetBadge always rebuilds.
m_currentBadge = null;
if (m_badgeIconsIsCreated)
{
m_badgeIconsIsCreated = false;
if (m_badgeIconR != null)
{
Destroy(m_badgeIconR.gameObject);
}
if (m_badgeIconL != null)
{
Destroy(m_badgeIconL.gameObject);
}
m_badgeIconR = null;
m_badgeIconL = null;
}
}

private void CreateAndPrepareBadgeIcon(ref GameObject in_gameObject, SyncData.Badge in_badge, bool in_left)
{
in_gameObject = BadgeWidgetHelper.CreateBadgeIconSprite(in_badge, "CC_badge_icon(gen)", ICON_SCALE_FACTOR);
// Puts the icon on this object's layer so it is drawn together with its host.
FormUtility.SetLayer(gameObject.layer, in_gameObject);
in_gameObject.transform.parent = in_left ? BageTransformL : BageTransformR;
// Local z of ICON_OFFSET_FACTOR (-0.1) shifts the icon along its anchor's z axis.
in_gameObject.transform.localPosition = new Vector3(0f, 0f, ICON_OFFSET_FACTOR);
in_gameObject.transform.localScale = Vector3.one;
in_gameObject.transform.localRotation = Quaternion.identity;
}

/// <summary>
/// Does nothing when the view, its command center, that center's GameObject or the component is
/// null.
/// </summary>
public static void ResetCcSquadBadgeEffect(MapView in_view)
{
if (in_view != null && in_view.CommandCenter != null && in_view.CommandCenter.GameObject != null)
{
CC_SquadBadgeEffect ccSquadBadgeEffect = in_view.CommandCenter.GameObject.GetComponent<CC_SquadBadgeEffect>();
if (ccSquadBadgeEffect != null) ccSquadBadgeEffect.ResetBadge();
}
}
}
