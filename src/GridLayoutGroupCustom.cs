/*
 * Resizes the grid's cells once, when the component is enabled, so that constraintCount cells plus
 * their spacing fill the rect's width, height or both.
 */
using UnityEngine;
using UnityEngine.UI;
public class GridLayoutGroupCustom : GridLayoutGroup
{
    public bool SizeFitWidth;
    public bool SizeFitHeight;

    protected override void OnEnable()
    {
        base.OnEnable();

        RectTransform r = (RectTransform)transform;
        Vector2 size = cellSize;

        if (SizeFitWidth)
        {
            // Example: a width of 300, spacing of 10 and a count of 3 give (300 - 20) / 3 = 93.33.
            size.x = (r.rect.width - spacing.x * (constraintCount - 1)) / constraintCount;
            cellSize = size;
        }

        if (SizeFitHeight)
        {
            size.y = (r.rect.height - spacing.y * (constraintCount - 1)) / constraintCount;
            cellSize = size;
        }
    }
}
