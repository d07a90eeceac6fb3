/*
 * Tests the play screen's shared behaviour: full-screen and back-key handling, one clip per sound
 * call, the cycling loading text, the dropdown sample, the wheel's stop angle and the number
 * abbreviation. Each fact boots the game with Start, drives it through Run commands, then checks
 * the resulting objects or how often a message was recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Jobs 21-24, and the wheel and number rules that the play screen rests on.</summary>
public class EverywhereTests : GameTest
{
    public EverywhereTests(Server server) : base(server) { }

    [Fact]
    public void Keys_F11TogglesFullScreen_EscapeTwiceMovesToTheBackground()
    {
        Start();
        Run("key F11");
        Assert.True(UnityEngine.Screen.fullScreen);
        Assert.Equal(FullScreenMode.FullScreenWindow, UnityEngine.Screen.fullScreenMode);
        Run("key F11");
        Assert.False(UnityEngine.Screen.fullScreen);
        // One Escape followed by a half-second pause records no move to the background, and the
        // pause also keeps that press from pairing with the next ones.
        Run("key Escape", "wait 0.5");
        Assert.Equal(0, Count("moveTaskToBack"));
        // Only two presses close together trigger it. Three presses in all give exactly one move,
        // not two.
        Run("key Escape", "key Escape");
        Assert.Equal(1, Count("moveTaskToBack"));
    }

    [Fact]
    public void Sounds_EachPlaysItsOwnClip_AMissingClipLogsAnError()
    {
        Start();
        var sound = SoundManager.instance;
        // The five calls are made straight on the manager. The click on the register button adds
        // the sixth clip, so each clip name should be recorded exactly once.
        sound.PlayButtonOff(); sound.PlayNewRound(); sound.PlaySecond(); sound.PlaySpinner(); sound.PlayWin();
        Run("click RegisterButton");
        foreach (var clip in new[] { "buttonOff", "newRound", "second", "spinner", "win", "click" })
            Assert.Equal(1, Count("Sound: " + clip));
        // With the win clip cleared, playing it logs the missing-clip error once instead of a
        // sound.
        sound.win = null;
        sound.PlayWin();
        Assert.Equal(1, Count("AudioSource ya Clip missing!"));
    }

    [Fact]
    public void LoadingText_CyclesWhileShownAndStopsWhenHidden()
    {
        Start();
        var page = Obj("LoadingPage");
        page.SetActive(true);
        var seen = new HashSet<string>();
        // Polls for up to two seconds, collecting the distinct texts until all three dot counts
        // have appeared.
        Until(() => { seen.Add(Get<TMPro.TMP_Text>("LoadingText").text); return seen.Count == 3; }, 2);
        Assert.Equal(new HashSet<string> { "Loading.", "Loading..", "Loading..." }, seen);
        page.SetActive(false);
        // activeSelf reads the text's own flag, not the parent's, so hiding the page must switch
        // the text off itself.
        Assert.False(Obj("LoadingText").activeSelf);
    }

    [Fact]
    public void DropdownSample_ShowsBothValuesOrAsksForASelection()
    {
        Start();
        Run("load DropdownSample", "click SubmitButton");
        Assert.Contains("SelectedText: Error: Please make a selection", Screen);
        Run("type Dropdown 1", "type DropdownWithPlaceholder 2", "click SubmitButton");
        Assert.Equal("Selected values:\n1 - 2", Get<TMPro.TMP_Text>("SelectedText").text);
    }

    [Fact]
    public void Spin_StopsOnTheResult_AndIgnoresOneOutside0To9()
    {
        Start();
        Run("load Play", "wait 0.1");
        var wheel = PlayManager.instance.wheelManager;
        // 12 lies outside 0 to 9, so Spin logs the index error once and does not start.
        wheel.wheelResulVal = 12;
        wheel.Spin();
        Assert.Equal(1, Count("Index must be 0–9!"));
        wheel.wheelResulVal = 7;
        wheel.Spin();
        // Allows six seconds for the spin to finish and report its result.
        WaitFor("Wheel Result = 7", 6);
        // Clockwise index 3, 36° a segment, from the 18° offset: 18 - 108 = -90.
        Assert.Equal(270f, Obj("WheelImage").transform.localEulerAngles.z, 1);
    }

    [Theory]
    [InlineData(9999, "9999")]
    [InlineData(12345, "12.3K")]
    [InlineData(2500000, "2.5M")]
    [InlineData(1500000000, "1.5B")]
    public void FormatNumber_AbbreviatesEachRange(long value, string shown)
    {
        // For example, 2500000 is 2.5 millions, shown as "2.5M". 9999 stays below the first
        // abbreviated range and is shown in full.
        Assert.Equal(shown, PlayManager.FormatNumber(value));
    }
}
