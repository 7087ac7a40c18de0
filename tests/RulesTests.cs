/*
 * Tests the pure game rules: which grid part and section a position falls in, which four culling
 * groups surround a position, and which level and level progress a score gives. The grid has 7 by
 * 7 parts covering -80 to 80 on both axes, with ids 1 to 49 numbered from the bottom-left, 1 per
 * step in x and 7 per step in y.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests : GameTest
{
	[Fact]
	public void GridPartsAreNumberedRowByRowAndTakeTheEdgesAboveAndToTheRight()
	{
		GameManager gameManager = Game.gameManager;
		// The top-right x of the first part is a shared edge, and a position exactly on it belongs
		// to the next part.
		float edge = gameManager.networkCullingGrid[0, 0].positionTopRight.x;
		Assert.Equal(Enumerable.Range(1, 49), gameManager.networkCullingGridPartIds);
		Assert.Equal(1, gameManager.GetGridPartForPosition(new Vector3(-80, -80, 0)).id);
		Assert.Equal(2, gameManager.GetGridPartForPosition(new Vector3(edge, -79, 0)).id);
		Assert.Equal(8, gameManager.GetGridPartForPosition(new Vector3(-79, edge, 0)).id);
		Assert.Equal(49, gameManager.GetGridPartForPosition(new Vector3(80, 80, 0)).id);
		// A position past the outer border of 80 falls in no part, so the result is null.
		Assert.Null(gameManager.GetGridPartForPosition(new Vector3(81, 0, 0)));
		GridPart middle = gameManager.GetGridPartForPosition(Vector3.zero);
		Assert.Equal(25, middle.id);
		// The exact centre of the middle part counts as TopRight.
		Assert.Equal(GridSection.TopRight, gameManager.GetGridSectionForPosition(middle, Vector3.zero));
		Assert.Equal(GridSection.BottomLeft, gameManager.GetGridSectionForPosition(middle, new Vector3(-1, -1, 0)));
		Assert.Equal(GridSection.BottomRight, gameManager.GetGridSectionForPosition(middle, new Vector3(1, -1, 0)));
		Assert.Equal(GridSection.TopLeft, gameManager.GetGridSectionForPosition(middle, new Vector3(-1, 1, 0)));
	}

	[Fact]
	public void CullingGroupsAreTheTwoByTwoBlockOnThePositionsSide()
	{
		// The 2 by 2 block extends toward the section's side but is clamped inside the grid. In
		// the corner at (0,0) it can only grow up and right, giving 1, 2, 8 and 9.
		Assert.Equal(new[] { 1, 2, 8, 9 }, Groups(0, 0, GridSection.TopRight));
		Assert.Equal(new[] { 6, 7, 13, 14 }, Groups(6, 0, GridSection.BottomLeft));
		Assert.Equal(new[] { 36, 37, 43, 44 }, Groups(0, 6, GridSection.BottomLeft));
		Assert.Equal(new[] { 41, 42, 48, 49 }, Groups(6, 6, GridSection.TopRight));
		Assert.Equal(new[] { 3, 4, 10, 11 }, Groups(3, 0, GridSection.BottomLeft));
		Assert.Equal(new[] { 4, 5, 11, 12 }, Groups(3, 0, GridSection.TopRight));
		Assert.Equal(new[] { 38, 39, 45, 46 }, Groups(3, 6, GridSection.TopLeft));
		Assert.Equal(new[] { 39, 40, 46, 47 }, Groups(3, 6, GridSection.BottomRight));
		Assert.Equal(new[] { 22, 23, 29, 30 }, Groups(0, 3, GridSection.TopLeft));
		Assert.Equal(new[] { 15, 16, 22, 23 }, Groups(0, 3, GridSection.BottomRight));
		Assert.Equal(new[] { 27, 28, 34, 35 }, Groups(6, 3, GridSection.TopRight));
		Assert.Equal(new[] { 20, 21, 27, 28 }, Groups(6, 3, GridSection.BottomLeft));
		Assert.Equal(new[] { 25, 26, 32, 33 }, Groups(3, 3, GridSection.TopRight));
		// From the centre part 25, BottomRight takes the part to the right and the row below,
		// giving 18, 19, 25 and 26.
		Assert.Equal(new[] { 18, 19, 25, 26 }, Groups(3, 3, GridSection.BottomRight));
		Assert.Equal(new[] { 17, 18, 24, 25 }, Groups(3, 3, GridSection.BottomLeft));
		Assert.Equal(new[] { 24, 25, 31, 32 }, Groups(3, 3, GridSection.TopLeft));
	}

	private static int[] Groups(int _x, int _y, GridSection _section)
	{
		// The grid is indexed as [x, y], so part (x, y) has id y * 7 + x + 1.
		return Game.gameManager.GetClosestNetworkCullingGroupsForPosition(Game.gameManager.networkCullingGrid[_x, _y], _section);
	}

	[Fact]
	public void LevelsFollowTheScoreThresholdsUpToTheTopLevel()
	{
		GameManager gameManager = Game.gameManager;
		// A negative score has no level.
		Assert.Null(gameManager.GetLevelForScore(-1));
		Assert.Equal(1, gameManager.GetLevelForScore(0).level);
		Assert.Equal(1, gameManager.GetLevelForScore(24).level);
		Assert.Equal(2, gameManager.GetLevelForScore(25).level);
		Assert.Equal(24, gameManager.GetLevelForScore(62499999).level);
		Assert.Equal(25, gameManager.GetLevelForScore(62500000).level);
		// Scores beyond the top threshold stay at level 25.
		Assert.Equal(25, gameManager.GetLevelForScore(int.MaxValue).level);
		Assert.Equal(0f, gameManager.GetLevelProgression(25));
		// A score of 500 lies 50 into a level spanning 450 to 1000, which gives 50/550.
		Assert.Equal(50f / 550f, gameManager.GetLevelProgression(500), 5);
		Assert.Equal(1f, gameManager.GetLevelProgression(62500000));
	}
}
