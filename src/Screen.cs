/*
 * Base for game screens: holds a list of elements and forwards update, draw and lifecycle calls to
 * them. Additions are queued and join the list at the start of the next Update, getting
 * LoadContent and OnActivated then if the screen is active. Removals are deactivated at once but
 * are still updated and drawn for 3 seconds before OnRemoved. While active, Update also turns a
 * gamepad Back press or the Escape key into OnBackKey.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    [Screen()]
    public abstract class Screen : ScreenElement
    {
        /// <summary>
        /// Shared by every screen; AddElement takes elements from it before creating new ones.
        /// </summary>
        private static ObjectPool objectPool = new ObjectPool();

        private List<ScreenElement> elements = new List<ScreenElement>();

        private class ElementToRemove
        {
            public ScreenElement Element;
            public float Time;
        }

        private List<ElementToRemove> elementsToRemove = new List<ElementToRemove>();
        private List<ScreenElement> elementsToAdd = new List<ScreenElement>();

        public bool IsActive { get; private set; }

        public Screen()
            : base()
        {

        }

        public override void Update(float dt)
        {
            // Applying queued additions here, before the loop below, keeps AddElement calls made
            // during an element's Update from changing the list while it is enumerated.
            foreach (ScreenElement element in elementsToAdd)
            {
                if (IsActive)
                {
                    element.LoadContent();
                    element.OnActivated();
                }

                elements.Add(element);
            }
            elementsToAdd.Clear();

            foreach (ScreenElement element in elements)
            {
                element.Update(dt);
            }

            // Walks backward so RemoveAt does not shift entries not yet visited; each pending
            // removal counts down from 3 seconds.
            for (int i = elementsToRemove.Count - 1; i >= 0; i--)
            {
                var el = elementsToRemove[i];
                el.Time -= dt;

                if (el.Time <= 0)
                {
                    elements.Remove(el.Element);
                    el.Element.OnRemoved();
                    elementsToRemove.RemoveAt(i);
                }
            }

            if (IsActive)
            {
                if (Microsoft.Xna.Framework.Input.GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One).Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed ||
                    GlowCore.InputManager.GetKeyState(Microsoft.Xna.Framework.Input.Keys.Escape) == KeyState.PressedOut)
                {
                    OnBackKey();                    
                }
            }
        }

        public override void Draw()
        {
            // Elements that draw through FontSpriteBatch do so inside this Begin/End pair, with
            // additive blending.
            GlowCore.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicWrap,
                null, null);

            foreach (ScreenElement element in elements)
            {
                element.Draw();
            }

            GlowCore.FontSpriteBatch.End();
        }

        public override void Initialize()
        {
            foreach (ScreenElement element in elements)
            {
                element.Initialize();
            }
        }

        public override void LoadContent()
        {
            foreach (ScreenElement element in elements)
            {
                element.LoadContent();
            }
        }

        public override void OnActivated()
        {
            IsActive = true;

            foreach (ScreenElement element in elements)
            {
                element.OnActivated();
            }
        }

        public override void OnDeactivated()
        {
            IsActive = false;

            foreach (ScreenElement element in elements)
            {
                element.OnDeactivated();
            }
        }

        public override void OnRemoved()
        {
            foreach (ScreenElement element in elements)
            {
                element.OnRemoved();
            }
        }

        protected virtual void OnBackKey()
        {
            
        }

        public T AddElement<T>() where T : ScreenElement, new()
        {
            var el = objectPool.GetObject<T>();
            if (el == null)
            {
                el = new T();
            }

            // The element is bound to this screen before it is queued, so callers can set its
            // properties right away; it joins the list on the next Update.
            el.InitializeElement(this);            

            elementsToAdd.Add(el);

            return el;
        }

        public void RemoveElement(ScreenElement element)
        {
            element.OnDeactivated();
            elementsToRemove.Add(new ElementToRemove()
                {
                    Element = element,
                    Time = 3.0f
                });            
        }

        /// <summary>
        /// Drops current elements and pending removals without calling OnRemoved on them.
        /// </summary>
        public virtual void Clear()
        {
            elementsToRemove.Clear();
            elements.Clear();
        }        
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ScreenAttribute : Attribute
    {
        public float AnimateOutTime { get; set; }
        public bool IsPopup { get; set; }
        public bool SafeToExit { get; set; }

        public ScreenAttribute()
        {
            AnimateOutTime = 3.0f;
            IsPopup = false;
            SafeToExit = false;
        }
    }
}
