/*
 * Swaps a button's Image and its TMP_Text between a normal and a hover colour pair: Start applies
 * the normal pair, OnMouseEnter the hover pair and OnMouseExit the normal pair again. Either
 * component may be absent, and each is checked for null before it is tinted.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonHoverEffect : MonoBehaviour
{
    public Color normalColor = new Color(0.2f, 0.2f, 0.8f, 1f);
    public Color hoverColor = new Color(0.4f, 0.4f, 1f, 1f);
    public Color textNormalColor = Color.white;
    public Color textHoverColor = Color.yellow;

    private Image buttonImage;
    private TMP_Text buttonText;

    void Start()
    {
        buttonImage = GetComponent<Image>();
        // GetComponentInChildren also searches this object itself, so a TMP_Text here is picked
        // before any child's.
        buttonText = GetComponentInChildren<TMP_Text>();

        if (buttonImage != null)
        {
            buttonImage.color = normalColor;
        }

        if (buttonText != null)
        {
            buttonText.color = textNormalColor;
        }
    }

    /// <summary>
    /// Unity sends OnMouseEnter and OnMouseExit to objects with a collider under the mouse; being
    /// public, they can also be called directly.
    /// </summary>
    public void OnMouseEnter()
    {
        if (buttonImage != null)
        {
            buttonImage.color = hoverColor;
        }

        if (buttonText != null)
        {
            buttonText.color = textHoverColor;
        }
    }

    public void OnMouseExit()
    {
        if (buttonImage != null)
        {
            buttonImage.color = normalColor;
        }

        if (buttonText != null)
        {
            buttonText.color = textNormalColor;
        }
    }

    public void OnButtonClick()
    {
        // Не изменяем цвет при нажатии
    }
}
