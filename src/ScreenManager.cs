/*
 * Keeps a list of screens whose last entry is the current one and defers every change to Update.
 * ShowScreen creates the screen and queues it; the next Update runs Initialize, LoadContent and
 * OnActivated, then adds it. A popup only deactivates the screens below it, while any other screen
 * queues all of them for removal. Queued screens keep updating and drawing until their
 * AnimateOutTime runs out, then get OnRemoved and Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace Glow
{
	public class ScreenManager
	{
		private List<Screen> screens = new List<Screen>();
		private List<ScreenToRemove> screensToRemove = new List<ScreenToRemove>();
		private List<Screen> screensToAdd = new List<Screen>();

		/// <summary>
		/// Static cache of each screen type's attribute so reflection runs once per type.
		/// </summary>
		private static Dictionary<Type, ScreenAttribute> screenAttributes = new Dictionary<Type, ScreenAttribute>();

		#region Properties

		public Screen CurrentScreen
		{
			get {
				if (screens.Count <= 0) {
					return null;
				}
				return screens[screens.Count-1];
			}
		}

		#endregion

		#region General

		public void ReloadContent()
		{
			foreach (var screen in screens) {
				screen.LoadContent();
			}
		}
		
		public void Update(float dt)
		{
			// New screens join before the update pass, so each gets its first Update in the frame
			// it is added.
			for (int i = 0; i < screensToAdd.Count; i++) {
				var screen = screensToAdd[i];
				screen.Initialize();
				screen.LoadContent();
				screen.OnActivated();
				screens.Add(screen);
			}
			screensToAdd.Clear();
			
			for (int i = 0; i < screens.Count; i++) {
				screens[i].Update(dt);
			}
			
			// Counts down by frame time, so a 1.5-second AnimateOutTime removes the screen on the
			// first frame where the summed time reaches 1.5; the backward walk keeps RemoveAt
			// safe.
			for (int i = screensToRemove.Count-1; i >= 0; i--) {
				var screen = screensToRemove[i];
				
				screen.Time -= dt;
				
				if (screen.Time <= 0) {
					screens.Remove(screen.Screen);
					screen.Screen.OnRemoved();
					screen.Screen.Clear();
					screensToRemove.RemoveAt(i);
				}
			}
		}
		
		public void Draw()
		{
			for (int i = 0; i < screens.Count; i++) {
				screens[i].Draw();
			}
		}
		
		/// <summary>
		/// Returns the screen before Initialize runs, so the caller can set its properties first.
		/// </summary>
		public T ShowScreen<T> () where T : Screen, new()
		{
			var screen = new T();
			var isPopup = GetScreenAttribute(typeof(T)).IsPopup;
			
			if (isPopup) {
				foreach (var currentScreen in screens) {
					currentScreen.OnDeactivated();
				}
			} else {
				foreach (var currentScreen in screens) {
					QueueToRemove(currentScreen);
				}
			}
			screensToAdd.Add (screen);
			return screen;
		}
		
		public void RemoveScreen (Screen screen)
		{
			var isPopup = GetScreenAttribute(screen.GetType()).IsPopup;
			// Closing a popup reactivates each remaining screen not already queued for removal.
			if (isPopup) {
				foreach (var currentScreen in screens) {
					bool reactivate = true;
					foreach (var toRemove in screensToRemove) {
						if (toRemove.Screen == currentScreen) {
							reactivate = false;
						}
					}
					
					if (currentScreen != screen && reactivate) {
						currentScreen.OnActivated();
					}
				}
			}
			QueueToRemove(screen);
		}
		
		private void QueueToRemove(Screen screen)
		{
			screen.OnDeactivated();

			var attr = GetScreenAttribute(screen.GetType());
			
			var toRemove = new ScreenToRemove() {
				Screen = screen,
				Time = attr.AnimateOutTime,
			};
			
			screensToRemove.Add(toRemove);
		}

		public static ScreenAttribute GetScreenAttribute(Type type)
		{
			ScreenAttribute ret;
			screenAttributes.TryGetValue(type, out ret);

			if (ret == null) {
				ret = Attribute.GetCustomAttribute(type, typeof(ScreenAttribute)) as ScreenAttribute;
				screenAttributes.Add(type, ret);
			}

			return ret;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Screen waiting out its exit time before being removed.
		/// </summary>
		private class ScreenToRemove
		{
			public float Time;
			public Screen Screen;
		}

		#endregion
	}
}
