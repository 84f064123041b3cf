/*
 * Swaps the sprites on a header's child buttons among default, hover and selected sets, and
 * records the shown set in controlWindowState, which ControlHeaderState checks before re-applying
 * hover.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ControlWindowUi : MonoBehaviour
{
    public Sprite defaultIcon;
    public List<Sprite> selectedIcons;
    public List<Sprite> hoveredIcons;
    public List<Button> buttons;
    public ControlWindowState controlWindowState;

    void Awake()
    {
        buttons = new List<Button>(GetComponentsInChildren<Button>());
    }

    public void SetDefaultButtons()
    {
        foreach (Button button in buttons)
        {
            button.image.sprite = defaultIcon;
        }
        controlWindowState = ControlWindowState.Default;
    }

    public void SetHoverButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            // Icons are matched by index, so hoveredIcons and selectedIcons need at least as many
            // entries as there are buttons.
            buttons[i].image.sprite = hoveredIcons[i];
        }
        controlWindowState = ControlWindowState.Hovered;
    }

    public void SetSelectedButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].image.sprite = selectedIcons[i];
        }
        controlWindowState = ControlWindowState.Selected;
    }
}
