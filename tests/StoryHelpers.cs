// Paths and player steps of the story tests (stories, events, missions, tutorial, guide, notifications, facility
// management): the story player's buttons, the facility management window's sections, the debug window (F3).
using System;
using System.IO;
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class Stories
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string Hud = "Canvas/ui_gamehud(Clone)/";
        public const string Player = Win + "ui_storyplayer2(Clone)/";
        public const string StoryText = Player + "TopSection/SectionContent/UISection(Clone)/Container/SectionItemText(Clone)";
        public const string Choice = Player + "BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";

        // A path under the story player, in the newest one when several are open.
        public static string InPlayer(string path)
        {
            // Several open story players show as indexed paths, ui_storyplayer2(Clone)[0]/ and so
            // on. This keeps the prefix, up to and including "]/", of the last such line in screen
            // order. With a single player there is no index, and the path is returned unchanged.
            string last = Game.Screen().Where(l => l.StartsWith(Win + "ui_storyplayer2(Clone)[")).Select(l => l.Substring(0, l.IndexOf("]/") + 2)).LastOrDefault();
            // The path must start with Player, whose unindexed prefix is swapped for the indexed
            // one.
            return last == null ? path : last + path.Substring(Player.Length);
        }
        public const string FacMgr = Win + "ui_facilitymanagement(Clone)/";
        public const string Missions = FacMgr + "Mask/Sections/Missions/";
        public const string MissionList = Missions + "MissionList/TabContents/TabContent_tab_missions_active/SectionContent/UISectionV2(Clone)/Container/UISectionItemListIconButton(Clone)";
        public const string MissionInfo = Missions + "MissionInfo/InfoPanel/SectionContent/UISectionV2(Clone)/Container/";
        public const string Tracked = Hud + "TrackedMissions/SectionContent/UISection_Clear(Clone)/Container/SectionItemText(Clone)";
        public const string Guide = FacMgr + "Mask/Sections/Guide/";

        // The text shown at a path ("text \"...\"" or "button \"...\"" lines give what is between the quotes), null when not on screen.
        public static string Text(string path)
        {
            string line = Game.Line(path + ": ");
            if (line == null) return null;
            int start = line.IndexOf('"');
            // A line without quotes, such as "toggle on", gives everything after "path: ".
            // LastIndexOf keeps quotes inside the text: text "say "hi"" gives say "hi".
            return start < 0 ? line.Substring(path.Length + 2) : line.Substring(start + 1, line.LastIndexOf('"') - start - 1);
        }

        // The texts of every line whose path starts with pathStart, in screen order.
        public static string[] Texts(string pathStart)
        {
            // Lines without a quote, such as images and toggles, are skipped, so the array holds
            // texts only.
            return Game.Screen().Where(l => l.StartsWith(pathStart) && l.Contains('"'))
                .Select(l => l.Substring(l.IndexOf('"') + 1, l.LastIndexOf('"') - l.IndexOf('"') - 1)).ToArray();
        }

        // The path of the line under pathStart that shows the text.
        public static string PathOf(string pathStart, string text)
        {
            return Game.PathOf(pathStart, "\"" + text + "\"");
        }

        // The story line shown by the newest story player.
        public static string StoryLine()
        {
            return Text(InPlayer(StoryText));
        }

        // Clicks the story choice showing the text (the "..." of a node with more lines too).
        public static void Choose(string text)
        {
            string path = PathOf(InPlayer(Choice), text);
            // The text line found is the button's ChoiceText child. Cutting that suffix clicks the
            // button itself, so the found path must end in /ChoiceText.
            Game.Do("click " + path.Substring(0, path.Length - "/ChoiceText".Length));
        }

        // Plays a story from the debug window (F3, Stories: the story picked in the dropdown, Play Story), then closes it.
        public static void PlayFromDebugWindow(string storyId)
        {
            Game.Do("key F3");
            string stories = WorldHelpers.DebugSection("spawners", "Stories");
            string dropdown = Game.Line(stories + "SectionItemDropdown(Clone)/Dropdown: ");
            Assert.NotNull(dropdown);
            // The dropdown line ends in " of [a|b|c]". A story id not among the options gives
            // index -1.
            string[] options = dropdown.Substring(dropdown.IndexOf(" of [") + 5).TrimEnd(']').Split('|');
            Game.Do("choose " + stories + "SectionItemDropdown(Clone)/Dropdown " + Array.IndexOf(options, storyId));
            Game.Do("click " + stories + "SectionItemButton(Clone)");
            // The second F3 closes the debug window again.
            Game.Do("key F3");
        }

        // The ids of the facility management sections on screen (their toggle on and their panel shown).
        public static string[] OpenSections()
        {
            UIWinManagementInterface win = GM.UIMgr.GameHUD.UIFacilityManagement;
            // All four must hold, so a section counts only while its toggle, its panel, the window
            // and the screen line agree.
            return win.SectionToggleContents.Where(s => s.Toggle.isOn && s.WinPanel.Visible && win.Visible && Game.Line(FacMgr + "SectionToggles/Toggle_" + s.Id + ": toggle on") != null)
                .Select(s => s.Id).ToArray();
        }

        public const string Tutorial = Hud + "TutorialTasks/";

        // The headers of the "Getting Started" tasks shown ticked off (their status icon the completed one).
        public static string[] TickedTasks()
        {
            // The status icon's parent holds the HeaderText that is read.
            return Game.Screen().Where(l => l.StartsWith(Tutorial) && l.EndsWith("/StatusIcon: image IconTaskComplete"))
                .Select(l => Text(l.Substring(0, l.IndexOf("/StatusIcon: ")) + "/HeaderText")).ToArray();
        }

        public const string Notices = Hud + "NoticePanel/NoticeButtonTemplate(Clone)";

        // Runs frames (at most maxFrames) until a HUD notice shows the text; returns the notice button's path.
        public static string WaitForNotice(string text, int maxFrames = 1200)
        {
            // Checks every 30 frames, the first time before any frame runs. With the default 1200
            // that makes 40 checks.
            for (int i = 0; i < maxFrames; i += 30, GameHost.Frames(30))
            {
                string line = Game.Screen().FirstOrDefault(l => l.StartsWith(Notices) && l.EndsWith("/Text: text \"" + text + "\""));
                if (line != null) return line.Substring(0, line.IndexOf("/Text: "));
            }
            // The failure message lists the notice panel's lines. The return after it only
            // satisfies the compiler, as Assert.Fail throws.
            Assert.Fail("no notice \"" + text + "\"\n" + string.Join("\n", Game.Screen().Where(l => l.StartsWith(Hud + "NoticePanel"))));
            return null;
        }

        // A right click with the mouse on the middle of the UI object at the path.
        public static void RightClick(string path)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)GameObject.Find(path).transform).GetWorldCorners(corners);
            // Unity gives the corners as bottom-left, top-left, top-right, bottom-right, so
            // corners 0 and 2 are opposite and their mean is the middle.
            Vector3 middle = (corners[0] + corners[2]) / 2f;
            // Invariant keeps the decimal point a dot whatever the machine's culture.
            Game.Do(FormattableString.Invariant($"mouse {middle.x} {middle.y}"));
            // Button 1 is the right mouse button.
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            // One frame lets the UI handle the click before the caller reads the screen.
            GameHost.Frames(1);
        }

        // A mod in the user-data folder, enabled in mods.cfg, whose data file holds the given XML.
        public static string UserDataWithMod(string data)
        {
            // A fresh folder per call keeps one test's mods, config and saves away from the
            // others.
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + Guid.NewGuid().ToString("N"));
            Shell.WriteMod(userData, "storytest", "Story test", data);
            File.WriteAllText(Path.Combine(userData, "mods.cfg"), "storytest=True\n");
            return userData;
        }

        // Boots into the user-data folder, starts a new game and clicks the intro text away (the intro story stays open).
        public static void NewWorld(string userData = null)
        {
            Shell.Boot(userData);
            Shell.StartNewGame("mercury");
            ContinueIntroText();
        }

        // Clicks the game-intro text away when it can be clicked; the intro story shows.
        public static void ContinueIntroText()
        {
            Eco.WaitFor(Win + "ui_gameintrotext(Clone)/ContinueButton: button");
            Game.Do("click " + Win + "ui_gameintrotext(Clone)/ContinueButton");
            // The intro story's choice showing means the story player is up.
            Eco.WaitFor(Choice);
        }

        // Clicks through the intro story and closes the tips.
        public static void FinishIntro()
        {
            // At most 20 clicks, so a story that never ends cannot hang the test. With several
            // choices shown, the first, [0], is taken.
            for (int i = 0; i < 20 && Game.Line(Choice) != null; i++)
            {
                Game.Do("click " + (Game.Line(Choice + "[") != null ? Choice + "[0]" : Choice));
            }
            GameHost.Frames(2);
            Eco.CloseTips();
        }
    }
}
