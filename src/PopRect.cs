/*
 * A growing, rotating square that the player pops for the points shown on its face. Initialize
 * resets its state for reuse and copies Position into its collision boxes, then Update grows and
 * spins it until it is popped or exploded. Pop fades it out quickly and asks the owning ScreenGame
 * to remove it, while OverExplode turns it white, hides its text and slowly fades it without
 * removing it. Two oriented boxes serve different tests: a slightly shrunken one for rect-to-rect
 * overlap and an enlarged one for touches.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlueTween;

namespace Glow
{
	public class PopRect
	{
		/// <summary>
		/// Maps size in unscaled units to points: 1 up to 100, then from 2 at 100 rising by about
		/// one every 100 units to 8 at 700, and held at 8 beyond that.
		/// </summary>
		static Curve pointsCurve;

		static PopRect()
		{
			pointsCurve = new Curve ();
			pointsCurve.PostLoop = CurveLoopType.Constant;
			pointsCurve.PreLoop = CurveLoopType.Constant;
			pointsCurve.Keys.Add (new CurveKey (0, 1));
			pointsCurve.Keys.Add (new CurveKey (100, 1f));
			pointsCurve.Keys.Add (new CurveKey (100, 2));
            pointsCurve.Keys.Add (new CurveKey (200, 3));
			pointsCurve.Keys.Add (new CurveKey (300, 4));
			pointsCurve.Keys.Add (new CurveKey (400, 5));
			pointsCurve.Keys.Add (new CurveKey (500, 6));
			pointsCurve.Keys.Add (new CurveKey (600, 7));
			pointsCurve.Keys.Add (new CurveKey (700, 8));
		}

        ScreenGame game;

		Vector2 position;

		Color color;
		Color fontColor;
		float growthSpeed;
		float rotation;
        float angularVelocity;
		float size;

		float transparency;
		float fontTransparency;
        private bool isExploding;
		bool exploded;

		float popFluctuation;

        private Texture2D specialPicTexture;

		public int Points
		{
			get
			{
                // Dividing by ScreenScale makes the score independent of resolution; the cast
                // truncates, so a size of 250 units, between the keys for 3 and 4, scores 3.
                return (int)pointsCurve.Evaluate(size / GlowCore.ScreenScale);
            }
		}

		public BoundingSphere BoundingSphere
		{
			get
            {
				return new BoundingSphere(new Vector3(position, 0), size / 2f);
			}
		}

		public bool IsAlive { get; private set; }

		public Vector2 Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public float GrowthSpeed
		{
			get
			{
				return growthSpeed;
			}
			set
			{
				growthSpeed = value;
			}
		}

        public float AngularVelocity
        {
			get
			{
                return angularVelocity;
			}
			set
			{
                angularVelocity = value;
			}
		}

		public Color Color
		{
			get
			{
				return color;
			}
		}

        public SpecialPic SpecialPic { get; set; }

        OrientedBoundingBox orientedBox = new OrientedBoundingBox();
        OrientedBoundingBox orientedBoxTouch = new OrientedBoundingBox();
        OrientedBoundingBox orientedBoxTest = new OrientedBoundingBox();

        public PopRect()
		{
		}

		public void Initialize(ScreenGame game)
        {
            this.game = game;

			color = ColorHelper.ColorFromHSV (GlowCore.Random.NextFloat (360), GlowCore.Random.NextFloat(0.95f, 1f), GlowCore.Random.NextFloat(0.5f, 1f));
			fontColor = ColorHelper.ColorFromHSV (GlowCore.Random.NextFloat (360), GlowCore.Random.NextFloat(0.95f, 1f), GlowCore.Random.NextFloat(0f, 0.4f));
			transparency = 1;
			fontTransparency = 1;
			popFluctuation = 0;
            size = 0;
            // Origins are copied only here, so Position must be set before Initialize; moving the
            // rect later does not move its collision boxes.
            orientedBox.Origin = position;
			orientedBoxTouch.Origin = position;
			rotation = GlowCore.Random.NextFloat (MathHelper.TwoPi);
			isExploding = false;
			exploded = false;
            specialPicTexture = null;

			IsAlive = true;
		}

        public void LoadContent()
		{
            if (SpecialPic != null)
            {
				specialPicTexture = GlowCore.ContentManager.Load<Texture2D>(SpecialPic.Texture);
			}
		}

		public void Clear()
		{
            // Pop's removal callback reads game, so Clear must not run before that tween
            // completes.
            game = null;
		}

		public void Update(float dt)
		{
			if (IsAlive && !isExploding)
            {
				// Growth stops once size reaches the smaller screen side, though the last step may
				// overshoot it by one increment.
				if (size < MathHelper.Min(GlowCore.ScreenSize.Y, GlowCore.ScreenSize.X))
                {
                    size += growthSpeed * dt * GlowCore.ScreenScale;
                }

                rotation += angularVelocity * dt;

				// The collision box is 6 scaled pixels smaller per side than the drawn square and
				// the touch box 8 larger: at size 100 and scale 1 the half widths are 44 and 58.
				float orientedBoxSize = size / 2f - 6 * GlowCore.ScreenScale;
				orientedBox.HalfWidths = new Vector2(orientedBoxSize);
                orientedBox.AngleInRadians = rotation;

				float orientedBoxTouchSize = size / 2f + 8 * GlowCore.ScreenScale;
				orientedBoxTouch.HalfWidths = new Vector2(orientedBoxTouchSize);
				orientedBoxTouch.AngleInRadians = rotation;
			}
		}

		public bool Intersects(PopRect rect)
		{
			return orientedBox.Intersects(rect.orientedBox);
        }

		public bool Intersects(Vector2 vec, float radius)
		{
			// orientedBoxTest is reused for each touch test, as a square of half width radius at
			// the touch point.
			orientedBoxTest.Origin = vec;
			orientedBoxTest.HalfWidths = new Vector2(radius);
			return orientedBoxTouch.Intersects(orientedBoxTest);
		}

		public void Draw(float transp)
		{
			Texture2D texture = GlowCore.GlobalContent.TextureSquare;
			float scale = size / texture.Width;

			// Once Pop sets popFluctuation to 1, the square is drawn pure white, faded by
			// transparency.
			GlowCore.SpriteBatch.Draw (
				texture,
				position,
				null,
				Color.Lerp (color, Color.White, popFluctuation) * transparency * transp,
				rotation,
				texture.Center (),
				scale,
                SpriteEffects.None,
                0f
            );

			if (!exploded)
			{
				var font = GlowCore.GlobalContent.GlowFont80;
				string str = Points.ToString ();
				var stringSize = font.MeasureString (str);
				// Text height is 40% of the square: at size 200 with a measured height of 80 the
				// font scale is 1.
				float fontScale = size * 0.4f / stringSize.Y;
				GlowCore.FontSpriteBatch.DrawString (
					font,
					str,
					position,
					new Color(14, 14, 43) * fontTransparency * transp,
					rotation,
					stringSize / 2f,
					fontScale,
					SpriteEffects.None,
					1f
                );

                if (specialPicTexture != null)
                {
					// The special picture spans 80% of the square's width.
					float scaleInside = size * 0.8f / specialPicTexture.Width;

                    GlowCore.SpriteBatch.Draw(
                        specialPicTexture,
                        position,
                        null,
                        Color.Lerp(Color.White, Color.White, popFluctuation) * transparency * transp,
                        rotation,
                        specialPicTexture.Center(),
                        scaleInside,
                        SpriteEffects.None,
                        0f
                    );
				}
			}
		}

		public void DrawDebug(Texture2D texture)
		{
			orientedBox.DebugColor = Color.Wheat;
			orientedBox.Draw (texture, GlowCore.SpriteBatch);
		}

		public void Pop()
		{
			// The sound plays only on the first Pop; later calls still restart the fade.
			if (IsAlive) {
				GlowCore.MusicManager.PlayRectSound ();
            }

			popFluctuation = 1f;
            IsAlive = false;

			var tween = GlowCore.TweenManager.CreateTween();

			tween.To(
				value => transparency = value,
				transparency,
				0f,
				TimeSpan.FromSeconds(0.3f),
				LinearEase.Instance
			);

			tween.To(
				value => fontTransparency = value,
				fontTransparency,
				0f,
				TimeSpan.FromSeconds(0.3f),
				LinearEase.Instance
			);

			tween.Call (() => 
            {
				// Removal is queued after the two fades.
				game.RemoveRect (this);
			});

			tween.Start ();
		}

		public void OverExplode()
		{
			// Stops growth and rotation in Update while IsAlive stays true.
			isExploding = true;

			// The lerp starts from this copy because the tween overwrites color on every step.
			Color cachedColor = color;

			var tween = GlowCore.TweenManager.CreateTween();

			tween.To(
                value => color = Color.Lerp(cachedColor, Color.White, value),
				0f,
				1f,
				TimeSpan.FromSeconds(GlowCore.Random.NextFloat(2f, 2.5f)),
				LinearEase.Instance
			);

			tween.To (
				value => fontTransparency = value,
				fontTransparency,
				0f,
				TimeSpan.FromSeconds (2f),
                LinearEase.Instance
            );

			// Setting exploded hides the points text and special picture in Draw.
			tween.Call (() => exploded = true);
			tween.Wait (TimeSpan.FromSeconds (4));

			tween.To (
                value => transparency = value,
				transparency,
				0f,
                TimeSpan.FromSeconds (1.5f),
				LinearEase.Instance
			);

			tween.Start ();
		}
	}
}
