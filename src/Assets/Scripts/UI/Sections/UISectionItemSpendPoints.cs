/*
 * Wraps a pip progress bar with an increment and a decrement button. Each click moves the current
 * value by one, kept between zero and the bar's maximum, and then reports the new value through
 * CBPointsChanged. The descriptor string also becomes the label text.
 */
using MF;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemSpendPoints : UISectionItem 
{

    public UnityEngine.UI.Text Label;
    public UIPipProgress PIPProgress;
    public UnityEngine.UI.Button IncrementBtn;
    public UnityEngine.UI.Button DecrementBtn;

    public Action<UISectionItemSpendPoints, int> CBPointsChanged;

    public override void SetDescriptor(string descriptor)
    {
        base.SetDescriptor(descriptor);
        Label.text = descriptor;
    }


    public override void Destroy()
    {
        base.Destroy();
        // Drop the callback so a destroyed item no longer notifies its listener.
        CBPointsChanged = null;
    }

    public void SetMaxPoints(int points)
    {
        PIPProgress.SetMax(points);
    }



    public int CurrentPoints 
    {
        get { return PIPProgress.Current; }
    }

    public void OnIncrementBtnClicked()
    {
        // At the cap the click is ignored and no callback fires; for example, with Max 5 and
        // Current 5 the method returns here.
        if (PIPProgress.Current >= PIPProgress.Max)
            return;

        int current = PIPProgress.Current;
        current++;
        // Clamps to Max; for example, Current 4 with Max 5 steps to 5 and stays there.
        if (current > PIPProgress.Max)
            current = PIPProgress.Max;
        PIPProgress.SetCurrent(current);

        if (CBPointsChanged != null)
            CBPointsChanged(this, PIPProgress.Current);
    }

    public void OnDecrementBtnClicked()
    {
        // At zero nothing changes and listeners are not notified.
        if (PIPProgress.Current == 0)
            return;

        int current = PIPProgress.Current;
        current--;
        if (current < 0)
            current = 0;
        PIPProgress.SetCurrent(current);

        if (CBPointsChanged != null)
            CBPointsChanged(this, PIPProgress.Current);
    }

}
