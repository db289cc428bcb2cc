/*
 * Animates icons flying between two UI images for order-queue items, with at most one running
 * animation per classId. Icons come from a pool that is filled from the Icons list on the first
 * StartAnimation and grows by cloning Icons[0] whenever it is empty. Finished or killed items are
 * released and returned to the pool. A new request for a class that is already animating only
 * updates its count, unless the count drops to zero; then the old animation is killed and a new
 * one starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrderUnitsAnimationsController : MonoBehaviour
{
    public List<AnimationIconController> Icons;
    /// <summary>
    /// Guards EnqueueItems so the Icons list is queued only once. Clones added to Icons later go
    /// straight into the pool, so they are never queued twice.
    /// </summary>
    private bool _itemsInitialized;
    private Queue<AnimationIconController> _pool = new Queue<AnimationIconController>();
    private Dictionary<int, AnimationIconController> _runningAnimationItems = new Dictionary<int, AnimationIconController>();

    private void EnqueueItems()
    {
        if (_itemsInitialized)
        {
            return;
        }

        foreach (var item in Icons)
        {
            _pool.Enqueue(item);
        }

        _itemsInitialized = true;
    }

    /// <summary>
    /// Start animation
    /// </summary>
    /// <param name="from">Object from which the animation starts</param>
    /// <param name="to">Object to which the animation starts</param>
    /// <param name="data">Queue item details</param>
    public void StartAnimation(Image from, Image to, OrderQueueItemDetail data, bool afterAutoClickingFinished, int onStartAutoClickingItemsCount)
    {
        if (from == null || data == null || to == null)
        {
            return;
        }

        // Must run before GetObjForAnimation, because the pool stays empty until the Icons list
        // has been queued.
        EnqueueItems();

        if (CheckAnimatingObjects(data.classId, data.count))
        {
            return;
        }

        AnimationIconController target = GetObjForAnimation(from);
        if (target == null)
        {
            return;
        }

        // Dims the target image to half alpha while a count of 1 or less is in flight and keeps it
        // opaque for larger counts. The completion callback restores full alpha.
        to.color = new UnityEngine.Color(to.color.r, to.color.g, to.color.b, data.count <= 1 ? 0.5f : 1);
        target.ClassId = data.classId;
        target.SetTotalCount(data.count, afterAutoClickingFinished, onStartAutoClickingItemsCount);

        // This cannot overwrite a live entry: CheckAnimatingObjects returned false, so either no
        // entry existed or it was just killed and removed.
        _runningAnimationItems[data.classId] = target;

        target.StartAnimation(from, to, data.count == 1, sender =>
        {
            _runningAnimationItems.Remove(sender.ClassId);
            to.color = new UnityEngine.Color(to.color.r, to.color.g, to.color.b, 1f);
            sender.Release();
            _pool.Enqueue(sender);
        });
    }

    /// <summary>
    /// To determine whether it is necessary to break the animation if the number of objects has changed during the animation
    /// </summary>
    /// <param name="classId">Object type</param>
    /// <param name="count">number of new requested objects</param>
    /// <returns></returns>
    public bool CheckAnimatingObjects(int classId, int count)
    {
        AnimationIconController findValue = DictionaryUtils.GetValueOrDefault<int, AnimationIconController>(_runningAnimationItems, classId, null);
        if (findValue != null)
        {
            // Pushes the new count into the running item. If that leaves CurrentCount at 0, the
            // old item is freed and false lets the caller start afresh. Otherwise true tells the
            // caller to skip starting a new one.
            findValue.SetTotalCount(count, false, 0);
            if (findValue.CurrentCount == 0)
            {
                KillAnimatingObject(classId);
                return false;
            }
            return true;
        }
        return false;
    }

    public bool KillAnimatingObject(int classId)
    {
        AnimationIconController findValue = DictionaryUtils.GetValueOrDefault<int, AnimationIconController>(_runningAnimationItems, classId, null);
        if (findValue != null)
        {
            _runningAnimationItems.Remove(classId);
            findValue.Release();
            _pool.Enqueue(findValue);
            return true;
        }
        return false;
    }

    private AnimationIconController GetObjForAnimation(Image from)
    {
        // Icons must hold at least one item. Otherwise an empty pool cannot be refilled and
        // Dequeue throws InvalidOperationException.
        if (_pool.Count == 0 && Icons.Count > 0)
        {
            GameObject newObj = Instantiate(Icons[0].gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            AnimationIconController animItem = newObj.GetComponent<AnimationIconController>();
            animItem.transform.localScale = Vector3.one;
            animItem.ScaleGroup.transform.localScale = Vector3.one;
            animItem.AlphaGroup.alpha = 1;
            Icons.Add(animItem);
            _pool.Enqueue(animItem);
            // Passing false for worldPositionStays keeps the unit scales set above as local values
            // under this controller.
            this.SetParent(animItem);
        }

        AnimationIconController item = _pool.Dequeue();
        RectTransform itemRect = item.GetComponent<RectTransform>();
        // The icon copies the source image's rect size, local scale and sprite, so it starts out
        // looking like the source.
        itemRect.sizeDelta = new Vector2(from.rectTransform.rect.width, from.rectTransform.rect.height);
        itemRect.transform.localScale = from.rectTransform.localScale;
        FormUtility.SetImageFromAtlas(item.Image, @from.sprite.name);
        return item;
    }

    private void SetParent(AnimationIconController item)
    {
        RectTransform itemRect = item.GetComponent<RectTransform>();
        itemRect.SetParent(gameObject.GetComponent<RectTransform>(), false);
    }
}
