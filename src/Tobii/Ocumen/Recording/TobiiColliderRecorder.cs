/*
 * Records scene colliders each frame at end of frame: each collider's shape once, its world
 * transform whenever it changes, and its enable and disable transitions as lifetime events.
 * TransformsForAllColliders scans every collider FindObjectsOfType returns. AddEnabledChange
 * compares each collider's state with the last frame, and RecordGlobalDataFor writes geometry the
 * first time a game object is seen. The dictionaries keyed by instance id carry this state between
 * frames; Destroy clears them and ends the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ocumen.Piglet;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public class TobiiColliderRecorder : RecorderBase
    {
        /// <summary>
        /// _recordedColliders holds the geometry already written, and _seenColliders keeps the
        /// Collider for the same ids so that destroyed or deactivated ones can be found later.
        /// </summary>
        private readonly Dictionary<int, ColliderGeometry> _recordedColliders = new Dictionary<int, ColliderGeometry>();
        private readonly Dictionary<int, Collider> _seenColliders = new Dictionary<int, Collider>();
        private readonly Dictionary<int, Matrix4x4> _previousTransforms = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, bool> _previousEnabled = new Dictionary<int, bool>();
        private readonly HashSet<int> _ignoredColliders = new HashSet<int>();
        private readonly HashSet<int> _recordedEntities = new HashSet<int>();
        private readonly List<ColliderGeometry> _newColliders = new List<ColliderGeometry>();

        private WorldWriter _recorder;
        private bool _running;

        public override IEnumerator Run(WorldWriter recorder, ulong userId, ITimestampProvider timestampProvider)
        {
            _recorder = recorder;
            _running = true;

            while (_running)
            {
                yield return new WaitForEndOfFrame();

                var systemTime = SystemTimestamp.From(timestampProvider.GetTimestamp());
                var meta = new UserAtTime
                {
                    time = systemTime,
                    user_id = userId
                };

                var poses = TransformsForAllColliders(meta);
                _recorder.ColliderPoses(meta, poses);
            }
        }

        ColliderPose[] TransformsForAllColliders(UserAtTime meta)
        {
            var poses = new Dictionary<int, ColliderPose>();
            var instanceChanges = new List<InstanceLifetime>();

            var colliders = FindObjectsOfType<Collider>();
            foreach (var col in colliders)
            {
                AddEnabledChange(instanceChanges, col);

                // Disabled colliders still go through AddEnabledChange so their transition is
                // logged, but they get no geometry and no pose.
                if (!col.enabled) continue;

                RecordGlobalDataFor(col.gameObject, meta);

                var id = col.GetInstanceID();
                var localToWorld = col.transform.localToWorldMatrix;
                // A pose is written only when a collider is first seen or when its local-to-world
                // matrix differs from the stored one, so a static collider adds nothing after its
                // first frame.
                if (!_previousTransforms.ContainsKey(id) || _previousTransforms[id] != localToWorld)
                {
                    _previousTransforms[id] = localToWorld;
                    poses.Add(id, ColliderPose.From(localToWorld, id));
                }
            }

            // Each tracked collider that is destroyed, has no game object or is inactive in the
            // hierarchy gets a disabled event on every frame it stays that way. Its stored flag is
            // forced to false, so a later reactivation is reported as a change.
            instanceChanges.AddRange(_seenColliders.Where(seenCollider => seenCollider.Value == null || seenCollider.Value.gameObject == null || !seenCollider.Value.gameObject.activeInHierarchy)
                .Select(seenCollider =>
                {
                    _previousEnabled[seenCollider.Key] = false;
                    return InstanceLifetime.From(seenCollider.Key, false);
                }));
            // Lifetime events are written before Run writes the poses returned here.
            _recorder.InstanceLifetime(meta, instanceChanges.ToArray());
            return poses.Values.ToArray();
        }

        void AddEnabledChange(List<InstanceLifetime> changes, Collider coll)
        {
            var id = coll.GetInstanceID();
            var enabledNow = coll.enabled && coll.gameObject.activeInHierarchy;
            // A known collider reports only a change of state. An unknown collider reports only if
            // it starts disabled: first seen enabled adds nothing, and first seen disabled adds
            // false.
            if (_previousEnabled.TryGetValue(id, out var enabledPrevFrame))
            {
                if (enabledPrevFrame == enabledNow) return;
                changes.Add(InstanceLifetime.From(id, enabledNow));
            }
            else if (!enabledNow)
            {
                // started disabled
                changes.Add(InstanceLifetime.From(id, enabledNow));
            }
            _previousEnabled[id] = enabledNow;
        }

        void RecordGlobalDataFor(GameObject entity, UserAtTime meta)
        {
            var gameObjectId = entity.GetInstanceID();
            _newColliders.Clear();
            // Each game object is scanned once; on later calls _newColliders stays empty and
            // nothing is written.
            if (!_recordedEntities.Contains(gameObjectId))
            {
                var colliders = entity.GetComponentsInChildren<Collider>();
                foreach (var col in colliders)
                {
                    var id = col.GetInstanceID();
                    if (_recordedColliders.ContainsKey(id) || _ignoredColliders.Contains(id)) continue;

                    // A collider with no Renderer on its own game object is ignored for good.
                    if (col.gameObject.GetComponent<Renderer>() == null)
                    {
                        Debug.Log($"Ignoring collider {col.name} because it has no renderer.");
                        _ignoredColliders.Add(id);
                        continue;
                    }

                    // A collider is recorded only if its world bounds have non-zero extent on all
                    // three axes and its type converts to geometry. One that fails this check is
                    // not put in the ignore set, but its game object is still marked as scanned.
                    if (col.bounds.size.x > float.Epsilon && col.bounds.size.y > float.Epsilon && col.bounds.size.z > float.Epsilon && GeometryHelper.TryGetGeometryFrom(col, out var result))
                    {
                        var geometry = ColliderGeometry.From(result, id, gameObjectId);
                        _recordedColliders.Add(id, geometry);
                        _newColliders.Add(geometry);
                        _seenColliders.Add(id, col);
                    }
                }

                _recordedEntities.Add(gameObjectId);
            }

            if (_newColliders.Count > 0)
            {
                _recorder.ColliderGeometries(meta, _newColliders.ToArray());
            }
        }

        ObjectPose[] ColliderTransformsFrom(GameObject[] gameObjects, UserAtTime meta)
        {
            var poses = new List<ObjectPose>();
            foreach (var entity in gameObjects)
            {
                RecordGlobalDataFor(entity, meta);
                var gameObjectId = entity.GetInstanceID();
                var colliders = entity.GetComponentsInChildren<Collider>();
                foreach (var col in colliders)
                {
                    if (!col.enabled) continue;

                    var id = col.GetInstanceID();
                    poses.Add(ObjectPose.From(col.transform, id));
                }
            }

            return poses.ToArray();
        }

        public override void Destroy()
        {
            _running = false;
            _recordedColliders.Clear();
            _seenColliders.Clear();
            _previousTransforms.Clear();
            _previousEnabled.Clear();
            _ignoredColliders.Clear();
            _recordedEntities.Clear();
        }
    }
}
