/*
 * Paged intro window that shows a serialized list of header and text pairs one at a time. Its
 * button reads Next until the last page is on screen and Close after that. _currPage is the index
 * of the page being shown, except that once the last page is up it is set to pages.Count, which
 * tells the next click to close the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class IntroPage
{
    public string header;
    [TextArea(3, 10)]
    public string pageText;
}

class UIWinIntro : UIWindowPanel
{
    public List<IntroPage> pages;
    public Text PageText;
    public Text NextBtnText;
    private int _currPage;

    void Start()
    {
        UpdatePageContent();
        if(pages.Count == 1)
        {
            NextBtnText.text = "uigen.close".Translate();
            // With a single page, _currPage equals pages.Count at once, so the first click closes
            // the window.
            _currPage = 1;
        }
        else
        {
            NextBtnText.text = "uigen.next".Translate();
        }

        Show();
    }

    public void NextBtnClicked()
    {
        // are we done?
        if(_currPage == pages.Count)
        {
            Destroy();
        }

        _currPage++;
        // check if there is another page to show
        if (_currPage < pages.Count)
        {
            UpdatePageContent();
            // are we going to the last page?
            if (_currPage == pages.Count-1)
            {
                NextBtnText.text = "uigen.close".Translate();
                // Example with 3 pages: clicks move the index from 0 to 1 to 2. On reaching 2 the
                // label turns to Close and the index jumps to 3, so the following click meets the
                // Count check at the top.
                _currPage = pages.Count;
            }
            else
            {
                NextBtnText.text = "uigen.next".Translate();
            }
        }
        else
        {
            _currPage = pages.Count;
            NextBtnText.text = "uigen.close".Translate();
        }
    }

    public void SkipBtnClicked()
    {
        Destroy();
    }
    
    private void UpdatePageContent()
    {
        SetHeaderText(pages[_currPage].header.Translate());
        PageText.text = pages[_currPage].pageText.Translate();
    }

}
