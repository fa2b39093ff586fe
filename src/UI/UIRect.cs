using UnityEngine;

namespace PMod.UI
{
	/*
	 * A screen area given by two corners, with positions inside it given as ratios:
	 * x runs from the left edge (0) to the right edge (1), y from the bottom (0) to the top (1).
	 */
	public class UIRect
	{
		private Vector3 upperLeft;
		private Vector3 lowerRight;

		public UIRect(Vector3 upperLeft, Vector3 lowerRight)
		{
			this.upperLeft = upperLeft;
			this.lowerRight = lowerRight;
		}

		// Width and height, both positive.
		public Vector2 GetDimensions()
		{
			return new Vector2(lowerRight.x - upperLeft.x, upperLeft.y - lowerRight.y);
		}

		// Ratios outside 0..1 give points outside the area, e.g. x = 1.27 lies right of it.
		public Vector3 GetRatioPosition(float x, float y)
		{
			Vector2 dimensions = GetDimensions();
			return new Vector3(upperLeft.x + x * dimensions.x, lowerRight.y + y * dimensions.y, upperLeft.z);
		}
	}
}
