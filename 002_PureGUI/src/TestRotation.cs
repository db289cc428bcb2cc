/*
 * Rotates the object by a random amount on each left mouse click.
 */
using UnityEngine;

public class TestRotation : MonoBehaviour {
    // Update is called once per frame
    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            zalleZo.Debug(this, "here");
            // Integer arguments pick the int overload, so each component is an integer from -10 to
            // 9.
            Quaternion q = Quaternion.LookRotation(
            new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), Random.Range(-10, 10)));

            // Rotate adds the angles to the current rotation, so the clicks build on one another.
            gameObject.transform.Rotate(q.eulerAngles);

        }
    }
}
