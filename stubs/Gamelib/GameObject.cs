// Stand-in for the Gamelib engine layer's scene object and transform, written from the calls in
// src/.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Gamelib
{
    /// <summary>
    /// Position, rotation and scale as public fields, so single components can be set in place.
    /// </summary>
    public class Transform
    {
        public Vector3 Position;
        public Quaternion Rotation;
    }

    public class GameObject
    {
        public bool Enabled { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Objects are drawn in rising order, so higher priorities end up on top.
        /// </summary>
        public int Priority { get; set; }

        internal List<Scene> Scenes = new List<Scene>();
        internal bool Deleted;
        internal int UpdatedFrame = -1;

        public GameObject()
        {
            Enabled = true;
            Visible = true;
        }

        public void AddToScene(int pSceneIndex)
        {
            Scene scene = App.SceneManager.GetScene(pSceneIndex);
            if (!Scenes.Contains(scene))
            {
                Scenes.Add(scene);
                scene.Add(this);
            }
        }

        public void AddToScene(int[] pSceneIndices)
        {
            foreach (int i in pSceneIndices)
            {
                AddToScene(i);
            }
        }

        /// <summary>
        /// The object stops updating and drawing at once and leaves its scenes at the end of the
        /// frame, when OnDelete is called.
        /// </summary>
        public void Delete()
        {
            if (!Deleted)
            {
                Deleted = true;
                App.SceneManager.QueueDelete(this);
            }
        }

        public virtual void OnDelete()
        {
        }

        public virtual void Update(float dt)
        {
        }

        protected virtual void LateUpdate(float dt)
        {
        }

        protected virtual void Draw(int pPass)
        {
        }

        protected virtual void DrawHud()
        {
        }

        internal void CallLateUpdate(float dt) { LateUpdate(dt); }
        internal void CallDraw(int pPass) { Draw(pPass); }
        internal void CallDrawHud() { DrawHud(); }
    }
}
