using UnityEngine;

public class CursorController : MonoBehaviour
{
    //an array to manage ur cursors, but u could have more symple manual version where you have a public curos2d per
    //custom curos u plan to use
    public Texture2D[] cursorImages;
    public bool isDefaultCursor = true;

    /// <summary>
    /// Index 0 always means the system cursor, so cursorImages[0] is never used.
    /// </summary>
    public void SetCursorImage(int index)
    {
        //this resets your custom cursor to default
        if (index == 0)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            if (isDefaultCursor == false) isDefaultCursor = true;
        }
        else
        {
            // Hotspot at the image center: a 32x32 texture gives an offset of (16, 16).
            Vector2 cursorOffset = new Vector2(cursorImages[index].width / 2f, cursorImages[index].height / 2f);
            Cursor.SetCursor(cursorImages[index], cursorOffset, CursorMode.Auto);
            if (isDefaultCursor == true) isDefaultCursor = false;

        }
    }
}
