/*
 * A dropdown option that carries an extra string, data, next to its text and image, so a selection
 * handler can read an identifier from it.
 */
using UnityEngine.UI;
using UnityEngine;

public class CustomDropDownOptionData : Dropdown.OptionData
{
    public string data;
    public CustomDropDownOptionData(string text, Sprite image) {
        this.text = text;
        this.image = image;
    }
    public CustomDropDownOptionData(string text, Sprite image, string data) {
        this.text = text;
        this.image = image;
        this.data = data;
    }
}
