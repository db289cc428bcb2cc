/*
 * Drives one bullet by server time: Update waits for the creation time, spawns a pooled model at
 * the shot point, moves it each frame with ModelMovementAlgorithm, and ends it at arrival time,
 * when the battle view is gone or ended, or near the target. Ending plays the owner's damage
 * effect if a model exists, then a routine waits the model's destroy delay, returns it to the pool
 * and destroys this GameObject.
 */
using System.Collections;
using UnityEngine;

public class BulletLife : MonoBehaviour {
    private long _createAt;
    private long _at;
    private int _code;
    private Vector3 _currentPosition;
    private Vector3 _destination;
    private ModelMovementAlgorithm _movementAlgorithm;
    private Transform _targetTransform;
    private Transform _shotTransform;
    private MapObject _owner;
    private GameObject _bullet;
    private float _minDistance;
    private bool _destroyed;

    public void Initialize(long delay, long at, int code, Vector3 position, Transform shotTransform, Vector3 destination, ModelMovementAlgorithm movementAlgorithm, Transform targetTransform, MapObject owner) {
        // Creation time is now plus delay, while the arrival time is absolute as given.
        _createAt = MonoSingleton<SyncQueue>.get.serverTime + delay;
        _at = at;
        _code = code;
        _currentPosition = position;
        _shotTransform = shotTransform;
        _destination = destination;
        _movementAlgorithm = movementAlgorithm;
        _targetTransform = targetTransform;
        _owner = owner;
    }

    private void Update() {
        if (_destroyed) return;

        if (MonoSingleton<SyncQueue>.get.serverTime < _createAt) return;

        // _minDistance is compared with the squared distance and stays 0 until spawn; e.g. 4 ends
        // the bullet within 2 units.
        if (MonoSingleton<SyncQueue>.get.serverTime > _at || MonoSingleton<App>.get.BattleMapView == null || MonoSingleton<App>.get.BattleMapView.BattleEnded || _minDistance > 0 && (_currentPosition - GetTargetPosition()).sqrMagnitude < _minDistance) {
            DestroyBullet();
            return;
        }

        // Spawning happens on the first due frame; a failed spawn ends the bullet.
        if (_bullet == null && !CreateBullet()) {
            DestroyBullet();
            return;
        }

        MoveBullet();
    }

    private Vector3 GetTargetPosition() {
        // Follows a live, active target, else the fixed destination.
        if (_targetTransform != null && _targetTransform.gameObject.activeInHierarchy) {
            return _targetTransform.position;
        }

        return _destination;
    }

    private Quaternion GetRotationToTarget() {
        var direction = GetTargetPosition() - _currentPosition;
        return Quaternion.LookRotation(direction);
    }

    private void MoveBullet() {
        var vectorQuaternionPair = _movementAlgorithm.Calculate(_at, GetTargetPosition(), _currentPosition, _bullet.transform.rotation, false, Vector3.zero);
        _currentPosition = vectorQuaternionPair.Vector;
        _bullet.transform.rotation = vectorQuaternionPair.Quaternion;
        _bullet.transform.position = _currentPosition;
    }

    private bool CreateBullet() {
        if (_owner.IsDestroyed) {
            return false;
        }

        _currentPosition = GetShotPosition();
        _bullet = ObjectsPool.instance.request_bullet_instance(_code, "1", _currentPosition, GetRotationToTarget());

        if (_bullet == null) {
            return false;
        }

        // Sound key is the code plus ".bullet", e.g. 17.bullet.
        string soundName = _code + ".bullet";

        if (_owner != null && _owner.GameObject != null && MasterAudioConstants.SoundEnabledAndExists(soundName)) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundName, _owner.GameObject.transform);
        }

        var customProperties = _bullet.GetComponent<ObjectPropertiesCommon>();
        if (customProperties != null) {
            // Shortens the remaining flight by the clamped coefficient: now 1000, arrival 1600,
            // coefficient 0.25 gives 1600 - 150 = 1450.
            _at -= (long) ((_at - MonoSingleton<SyncQueue>.get.serverTime)*Mathf.Clamp01(customProperties.BulletSpeedCoeff));
            _minDistance = customProperties.BulletMinDistanceToTarget;
        }

        return true;
    }

    private Vector3 GetShotPosition() {
        // Without a shot transform the position passed to Initialize is used.
        return _shotTransform == null ? _currentPosition : _shotTransform.position;
    }

    private void DestroyBullet() {
        // Set first so Update stops at once.
        _destroyed = true;

        var attacker = _owner as AttackerBattleMapObject;
        // The impact is shown at the bullet's current position, only if a model was spawned.
        if (attacker != null && _bullet != null) {
            attacker.InstantiateDamageEffectAnyway(true, _currentPosition, _targetTransform, false);
        }

        new Job(DestroyBulletRoutine());
    }

    private IEnumerator DestroyBulletRoutine() {
        float bulletDestroyDelay = 0.0f;
        ObjectPropertiesCommon prop = null;
        if (_bullet != null) {
            prop = _bullet.GetComponent<ObjectPropertiesCommon>();
            if (prop != null) {
                bulletDestroyDelay = prop.BulletDestroyDelay;
            }
        }

        float startedAt = Time.time;
        // Even with zero delay the loop yields one frame, since 0 <= 0; it stops early once the
        // App singleton is gone.
        while (Time.time - startedAt <= bulletDestroyDelay && MonoSingleton<App>.isInstantinated) {
            yield return null;
        }

        _movementAlgorithm.Reset();

        if (_bullet != null) {
            ObjectsPool.instance.disable_bullet(_bullet, _code, false);
        }

        _bullet = null;
        Destroy(gameObject);
    }
}
