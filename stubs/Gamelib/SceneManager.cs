// Stand-in for the Gamelib engine layer's scenes, written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelib
{
    public class Scene
    {
        internal bool Active { get; set; }

        internal List<GameObject> Objects = new List<GameObject>();

        internal void Add(GameObject pObject)
        {
            Objects.Add(pObject);
        }

        /// <summary>
        /// The n-th object of the given type (or a subtype), in the order they were added. Deleted
        /// objects no longer count, though they leave the scene only at the end of the frame.
        /// </summary>
        public GameObject GetObject(Type pType, int pIndex)
        {
            return Objects.Where(o => pType.IsInstanceOfType(o) && !o.Deleted).ElementAtOrDefault(pIndex);
        }

        public Camera GetCamera(int pIndex)
        {
            return (Camera)GetObject(typeof(Camera), pIndex);
        }
    }

    public class SceneManager
    {
        private List<Scene> scenes = new List<Scene>();
        private List<GameObject> deleted = new List<GameObject>();
        private int frame;

        internal IEnumerable<Scene> ActiveScenes { get { return scenes.Where(s => s.Active); } }

        /// <summary>
        /// New scenes start inactive. The name only tells the reader which scene it is.
        /// </summary>
        public Scene AddScene(string pName)
        {
            Scene scene = new Scene();
            scenes.Add(scene);
            return scene;
        }

        public void RemoveScene(int pIndex)
        {
            scenes.RemoveAt(pIndex);
        }

        public Scene GetScene(int pIndex)
        {
            return scenes[pIndex];
        }

        public void ActivateScene(int pIndex)
        {
            scenes[pIndex].Active = true;
        }

        public void DeactivateScene(int pIndex)
        {
            scenes[pIndex].Active = false;
        }

        internal void QueueDelete(GameObject pObject)
        {
            deleted.Add(pObject);
        }

        /// <summary>
        /// Updates the objects that were enabled in an active scene when the frame began; one
        /// switched on during the frame starts with the next one. Deleted objects then leave.
        /// </summary>
        internal void Update(float dt)
        {
            frame++;
            List<GameObject> enabled = new List<GameObject>();
            foreach (Scene scene in ActiveScenes.ToList())
            {
                foreach (GameObject o in scene.Objects)
                {
                    if (o.Enabled && !o.Deleted && o.UpdatedFrame != frame)
                    {
                        o.UpdatedFrame = frame;
                        enabled.Add(o);
                    }
                }
            }
            foreach (PhysicsObject o in enabled.OfType<PhysicsObject>())
            {
                o.ClaimUserData();
            }
            foreach (GameObject o in enabled)
            {
                if (o.Enabled && !o.Deleted)
                {
                    o.Update(dt);
                }
            }
            foreach (GameObject o in enabled)
            {
                if (o.Enabled && !o.Deleted)
                {
                    o.CallLateUpdate(dt);
                }
            }
            RemoveDeleted();
        }

        private void RemoveDeleted()
        {
            while (deleted.Count > 0)
            {
                List<GameObject> batch = deleted;
                deleted = new List<GameObject>();
                foreach (GameObject o in batch)
                {
                    foreach (Scene s in o.Scenes)
                    {
                        s.Objects.Remove(o);
                    }
                    o.Scenes.Clear();
                    o.OnDelete();
                }
            }
        }
    }
}
