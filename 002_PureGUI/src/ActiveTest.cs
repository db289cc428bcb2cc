/*
 * A keyboard-driven test harness that switches the Active flag of the Widget on each listed
 * PureForm, one form at a time or in fixed or random sequences. Awake deactivates every form
 * first, so each test starts from all forms hidden. Digit keys toggle a single form. Letter keys
 * apply several Active changes within one frame, or across frames through TN. F11 and F12 start
 * random coroutines that keep changing Active over many frames. Keys 1–3 and the letter keys index
 * forms 0 to 2, so the list needs at least three entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class ActiveTest : MonoBehaviour
{
public List<PureGUI.PureForm> forms;

private void Awake()
{
CloseForms();
}

private void Update()
{
if (Input.GetKeyDown(KeyCode.Alpha0)) CloseForms();
if (Input.GetKeyDown(KeyCode.Alpha1)) forms[0].Widget.Active = !forms[0].Widget.Active;
if (Input.GetKeyDown(KeyCode.Alpha2)) forms[1].Widget.Active = !forms[1].Widget.Active;
if (Input.GetKeyDown(KeyCode.Alpha3)) forms[2].Widget.Active = !forms[2].Widget.Active;
// A switches form 1 on and off in the same frame, so it ends inactive.
if (Input.GetKeyDown(KeyCode.A))
{
forms[1].Widget.Active = true;
forms[1].Widget.Active = false;
}
if (Input.GetKeyDown(KeyCode.Z))
{
forms[1].Widget.Active = true;
forms[1].Widget.Active = false;
forms[2].Widget.Active = true;
}
if (Input.GetKeyDown(KeyCode.X))
{
forms[1].Widget.Active = false;
forms[1].Widget.Active = true;
forms[1].Widget.Active = false;
}
if (Input.GetKeyDown(KeyCode.C))
{
forms[1].Widget.Active = true;
forms[1].Widget.Active = false;
forms[1].Widget.Active = true;
}
if (Input.GetKeyDown(KeyCode.V))
{
forms[1].Widget.Active = true;
forms[2].Widget.Active = true;
forms[1].Widget.Active = false;
}
if (Input.GetKeyDown(KeyCode.N))
{
// TN does what Z does, except that form 2 is switched on one frame later.
StartCoroutine(TN());
}
if (Input.GetKeyDown(KeyCode.Q))
{
// Q and W drive the Text widget of the FormTest component on form 0; E changes that widget while
// form 0 is inactive, then shows the form.
forms[0].GetComponent<FormTest>().Text.Active = true;
}
if (Input.GetKeyDown(KeyCode.W))
{
forms[0].GetComponent<FormTest>().Text.Active = false;
}
if (Input.GetKeyDown(KeyCode.E))
{
forms[0].Widget.Active = false;
forms[0].GetComponent<FormTest>().Text.Active = true;
forms[0].Widget.Active = true;
}
if (Input.GetKeyDown(KeyCode.F11))
{
// These coroutines are started by name, so renaming a method stops its key from working.
StartCoroutine("RandTest");
}
if (Input.GetKeyDown(KeyCode.F12))
{
StartCoroutine("RandTest2");
}
}

IEnumerator TN()
{
forms[1].Widget.Active = true;
forms[1].Widget.Active = false;
yield return null;
forms[2].Widget.Active = true;
}
IEnumerator RandTest()
{
// The integer overload of Random.Range excludes its upper bound, so this runs 15 to 49 rounds.
int count = UnityEngine.Random.Range(15, 50);
for (int i = 0; i < count; i++)
{
int r = UnityEngine.Random.Range(0, 2);
for (int k = 0; k < r; k++)
{
// BoolRand is read twice, once for the test and once for the value, so this assignment can still
// set false. r is 0 or 1, so a round makes at most one change.
if (BoolRand) FormRand.Widget.Active = BoolRand;
}
if (BoolRand) yield return new WaitForEndOfFrame();
if (BoolRand) yield return new WaitForSeconds(0.5f);
}
Debug.Log("DONE!");
}
IEnumerator RandTest2()
{
for (int i = 0; i < 500; i++)
{
// r is 0 to 4 frames waited after each of the three changes; with r = 0, all three changes land in
// the same frame.
int r = Random.Range(0, 5);
for (int k = 0; k < 3; k++)
{
FormRand.Widget.Active = BoolRand;
for (int j = 0; j < r; j++)
{
yield return null;
}
}
}
Debug.Log("DONE!");
}

bool BoolRand
{
get
{
return UnityEngine.Random.Range(0f, 1f) >= 0.5f;
}
}
PureForm FormRand
{
get
{
return forms[UnityEngine.Random.Range(0, forms.Count)];
}
}

void CloseForms()
{
foreach (PureForm form in forms)
{
form.Widget.Active = false;
}
}
}
