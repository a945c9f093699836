// Stand-in only (not Unity API): how the host and tests act on the UI as the player, through the current EventSystem
// and its StandaloneInputModule (the scene must have both, as a Unity scene does). The mouse itself needs nothing
// here: StandaloneInputModule reads UnityEngine.Input once per frame (EventSystem.Update) and turns moves, presses and
// releases at the mouse position into pointer events on the UI object under it (UI raycast).
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class UIInput
    {
        // The input comes in the frame after the last one stepped: behaviours added since then have their Start first,
        // as in Unity, where the event system handles input in Update.
        private static PointerInputModule Module()
        {
            Runtime.RunStarts();
            EventSystem es = EventSystem.current;
            if (es == null) throw new InvalidOperationException("UIInput: no enabled EventSystem in the scene.");
            PointerInputModule module = es.currentInputModule as PointerInputModule;
            if (module == null) throw new InvalidOperationException("UIInput: the EventSystem has no enabled StandaloneInputModule.");
            return module;
        }

        // A left click on the object, as the player clicking it.
        public static bool Click(GameObject target)
        {
            return Click(target, PointerEventData.InputButton.Left);
        }

        // A click with the given button. The pointer moves onto the object (exit/enter on the objects left and entered,
        // up the parents), then down, up and click go to the first object up its parents that handles each (a disabled
        // handler is skipped; a Selectable that is not interactable takes the click and does nothing); a pressed
        // interactable Selectable becomes the selected object. The pointer stays on the object until it moves.
        // False (and nothing happens) when the player could not reach the object: inactive, not under an enabled
        // Canvas, or under a CanvasGroup that blocks raycasts. Objects covering it are not considered.
        public static bool Click(GameObject target, PointerEventData.InputButton button)
        {
            if (target == null) throw new ArgumentNullException("target");
            PointerInputModule module = Module();
            if (!UIRaycast.CanReceivePointer(target)) return false;
            module.MoveOnto(target);
            module.Press(button);
            module.Release(button);
            return true;
        }

        // Moves the pointer to a screen position (pixels, origin bottom left): exit/enter on the UI objects left and
        // entered, from the UI raycast there; drags of a held button follow.
        public static void PointAt(Vector2 screenPosition)
        {
            Module().MoveTo(screenPosition);
        }

        // Types into an InputField: a click on it (selecting and focusing it), the text replaced by what is typed
        // (cut to characterLimit; onValueChanged if it changed), then the edit ends (onEndEdit). False when the field
        // cannot be reached or is not interactable.
        public static bool Type(GameObject inputField, string text)
        {
            if (inputField == null) throw new ArgumentNullException("inputField");
            InputField field = inputField.GetComponent<InputField>();
            if (field == null) throw new ArgumentException("UIInput.Type: " + inputField.name + " has no InputField.");
            if (!Click(inputField)) return false;
            if (!field.IsActive() || !field.IsInteractable()) return false;
            field.ActivateInputField();
            field.TypeText(text ?? string.Empty);
            field.DeactivateInputField();
            return true;
        }

        // Picks an option of a Dropdown: a click opens its list, the option's click sets the value (onValueChanged if
        // it changed) and closes the list. False when the dropdown cannot be reached, is not interactable, or has no
        // such option.
        public static bool Choose(GameObject dropdown, int index)
        {
            if (dropdown == null) throw new ArgumentNullException("dropdown");
            Dropdown list = dropdown.GetComponent<Dropdown>();
            if (list == null) throw new ArgumentException("UIInput.Choose: " + dropdown.name + " has no Dropdown.");
            if (!Click(dropdown)) return false;
            if (!list.isShown) return false;
            if (index < 0 || index >= list.options.Count)
            {
                list.Hide();
                return false;
            }
            list.OnSelectItem(index);
            return true;
        }

        // Drags a Slider's handle to a value: pressed (selected), the value set (clamped, rounded for whole numbers;
        // onValueChanged if it changed), released. False when it cannot be reached or is not interactable.
        public static bool Slide(GameObject slider, float value)
        {
            if (slider == null) throw new ArgumentNullException("slider");
            Slider bar = slider.GetComponent<Slider>();
            if (bar == null) throw new ArgumentException("UIInput.Slide: " + slider.name + " has no Slider.");
            PointerInputModule module = Module();
            if (!UIRaycast.CanReceivePointer(slider)) return false;
            module.MoveOnto(slider);
            module.Press(PointerEventData.InputButton.Left);
            bool moved = bar.IsActive() && bar.IsInteractable();
            if (moved) bar.value = value;
            module.Release(PointerEventData.InputButton.Left);
            return moved;
        }
    }
}
