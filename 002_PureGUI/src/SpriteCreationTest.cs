/*
 * Exercises four ways of creating ObjectsCount exSprite objects, bracketing each creation step
 * with a named Diagnostics watcher. Start runs TestCount rounds; within a round each test is
 * preceded by a two-second wait and followed by ClearTest, which destroys every active exSprite in
 * the scene. The tests differ in source and in what is bracketed: cloning the prefab asset,
 * cloning a scene copy, activating pre-made inactive copies, and one Instantiate of a whole
 * hierarchy.
 */
using UnityEngine;
using System.Collections;

public class SpriteCreationTest : MonoBehaviour
{
    public exSprite PrefabObject;
    public int ObjectsCount = 1000;
    public int TestCount = 3;

    private IEnumerator Start()
    {
        for (int i = 0; i < TestCount; i++)
        {
            // The wait also lets the previous ClearTest's deferred Destroy calls complete before
            // the next test starts.
            yield return new WaitForSeconds(2.0f);
            Test_1();
            ClearTest();

            yield return new WaitForSeconds(2.0f);
            Test_2();
            ClearTest();

            yield return new WaitForSeconds(2.0f);
            Test_3();
            ClearTest();

            yield return new WaitForSeconds(2.0f);
            Test_4();
            ClearTest();
        }

        zalleZo.Debug(this, "Complete");
    }

    private void Test_1()
    {
        if (PrefabObject != null)
        {
            Diagnostics.CreateWatcher("Test 1");

            for (int i = 0; i < ObjectsCount; i++)
            {
                Instantiate(PrefabObject);
            }

            Diagnostics.DestroyWatcher("Test 1");
        }
        else
        {
            zalleZo.Error(this, "Test 1 is failed, PrefabObject == null");
        }
    }

    private void Test_2()
    {
        if (PrefabObject != null)
        {
            // The clone source is itself a scene object; it is made before the watcher so only the
            // copies are bracketed.
            exSprite objectForClone = Instantiate(PrefabObject) as exSprite;

            Diagnostics.CreateWatcher("Test 2");

            for (int i = 0; i < ObjectsCount; i++)
            {
                Instantiate(objectForClone);
            }

            Diagnostics.DestroyWatcher("Test 2");
        }
        else
        {
            zalleZo.Error(this, "Test 2 is failed, PrefabObject == null");
        }
    }

    private void Test_3()
    {
        if (PrefabObject != null)
        {
            // Creation and deactivation happen outside the watcher, so only SetActive(true) on
            // each sprite is bracketed.
            exSprite[] sprites = new exSprite[ObjectsCount];

            for (int i = 0; i < ObjectsCount; i++)
            {
                sprites[i] = Instantiate(PrefabObject) as exSprite;
                sprites[i].gameObject.SetActive(false);
            }

            Diagnostics.CreateWatcher("Test 3");

            for (int i = 0; i < ObjectsCount; i++)
            {
                sprites[i].gameObject.SetActive(true);
            }

            Diagnostics.DestroyWatcher("Test 3");
        }
        else
        {
            zalleZo.Error(this, "Test 3 is failed, PrefabObject == null");
        }
    }

    private void Test_4()
    {
        if (PrefabObject != null)
        {
            exSprite objectForClone = Instantiate(PrefabObject) as exSprite;
            // ObjectsCount - 1 children plus the root give ObjectsCount sprites, e.g. 1000 sprites
            // in one hierarchy copied by a single Instantiate.
            for (int i = 0; i < ObjectsCount - 1; i++)
            {
                exSprite child = Instantiate(PrefabObject) as exSprite;
                child.transform.parent = objectForClone.transform;
            }

            Diagnostics.CreateWatcher("Test 4");

            Instantiate(objectForClone);

            Diagnostics.DestroyWatcher("Test 4");
        }
        else
        {
            zalleZo.Error(this, "Test 4 is failed, PrefabObject == null");
        }
    }

    private void ClearTest()
    {
        // FindObjectsOfType returns only active objects; clone sources and Test 3 sprites are
        // active by now, so they are removed too.
        exSprite[] objects = FindObjectsOfType(typeof (exSprite)) as exSprite[];
        for(int i = 0; i < objects.Length; i++)
        {
            Destroy(objects[i].gameObject);
        }
    }
}
