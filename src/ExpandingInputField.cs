/*
 * Keeps a parent LayoutElement tall enough to show all the text of the InputField on the same
 * GameObject. Start caches the field, hooks ResizeInput to every value change and records the
 * parent's starting preferred height as the floor, minHeight. Each text change, and each call to
 * textbox_select, measures the text at the text rect's current size and sets the parent's
 * preferred height to the larger of that measurement and minHeight. textbox_deselect shrinks it
 * back to minHeight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExpandingInputField : UIBehaviour {

    public LayoutElement inputparent;

    InputField inf;

    public float minHeight = 1f;
     
    protected override void Start()
    {
        inf = gameObject.GetComponent<InputField>();
        //https://forum.unity3d.com/threads/change-position-of-inputfield-component-with-setallSelectorDirty.220824/
        inf.onValueChange.AddListener(ResizeInput);

        // Any inspector value of minHeight is overwritten here by the parent's preferred height at
        // Start, so inputparent must be assigned before Start runs.
        minHeight = inputparent.preferredHeight;
    }

    public void textbox_select()
    {
        string txt = inf.text;
        Vector2 extents = inf.textComponent.rectTransform.rect.size;
        var settings = inf.textComponent.GetGenerationSettings(extents);
        settings.generateOutOfBounds = false;
        // The generated height is in pixels, so it is divided by pixels per unit; the extra 10 is added on top.
        float req_H = new TextGenerator().GetPreferredHeight(txt, settings) / inf.textComponent.pixelsPerUnit + 10;

        inputparent.preferredHeight = Mathf.Max(minHeight, req_H);
    }

    public void textbox_deselect()
    {
        inputparent.preferredHeight = minHeight;
    }
           
    void ResizeInput(string text)
    {
        //https://docs.unity3d.com/ScriptReference/UI.Text-cachedTextGenerator.html
        float req_H = getRequiredHeight();

        // Any req_H not above height minus 10 is below height plus 10, so one branch always runs.
        // Example: text 60 px high at pixelsPerUnit 2 gives 40; with minHeight 50 the height
        // becomes 50.
        if (req_H > inf.textComponent.rectTransform.rect.height - 10)
        {
            inputparent.preferredHeight = Mathf.Max(minHeight, req_H);
        }
        else if (req_H < inf.textComponent.rectTransform.rect.height + 10)
        {
            inputparent.preferredHeight = Mathf.Max(minHeight, req_H);
        }
    }

    /// <summary>
    /// Preferred text height at the current width, in canvas units, plus 10.
    /// </summary>
    float getRequiredHeight()
    {
        string txt = inf.text;
        Vector2 extents = inf.textComponent.rectTransform.rect.size;
        var settings = inf.textComponent.GetGenerationSettings(extents);
        settings.generateOutOfBounds = false;
        return new TextGenerator().GetPreferredHeight(txt, settings) / inf.textComponent.pixelsPerUnit + 10;
    }
}
