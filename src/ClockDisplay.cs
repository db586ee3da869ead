/*
 * Draws a small time readout near the top of the screen while time passes. Update decides each
 * frame whether it shows and builds the text from Rest, and OnGUI only draws what Update left in
 * the shared visible and shown fields.
 */
using UnityEngine;

namespace SoDQuickRest;

public class ClockDisplay : MonoBehaviour
{
    GUIStyle style, box;
    Texture2D back;
    bool visible;
    string shown = "";

    public ClockDisplay(System.IntPtr ptr) : base(ptr) { }

    void Update()
    {
        try
        {
            bool standing = false;
            try { standing = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; } catch { }
            // Shows during the mod's own skip, or while spendingTimeMode is on and setAlarmMode is
            // off, and only with ShowClock on and a session loaded; any error hides it.
            visible = Plugin.ShowClock.Value && SessionData.Instance != null && (Rest.Own || standing);
            if (!visible) return;
            string clock = Rest.Fmt(Rest.Clock);
            // The end time is added only with more than 0.01 h (36 s of game time) left. Example:
            // clock 22.5 with 1.5 h left gives "22:30   until 00:00".
            shown = Rest.Own && Rest.HoursLeft > 0.01f ? clock + "   until " + Rest.Fmt(Rest.Clock + Rest.HoursLeft) : clock;
        }
        catch { visible = false; }
    }

    void OnGUI()
    {
        if (!visible) return;
        try
        {
            // Sizes scale with screen height against 1080: at 1440 rows s is 1.333, so the font is
            // 53 and the box about 560 by 85.
            float s = Screen.height / 1080f;
            if (style == null)
            {
                back = new Texture2D(1, 1);
                back.SetPixel(0, 0, new Color(0.08f, 0.06f, 0.1f, 0.8f));
                back.Apply();
                box = new GUIStyle();
                box.normal.background = back;
                style = new GUIStyle();
                style.normal.textColor = new Color(1f, 0.55f, 0.65f, 1f);
            }
            style.fontSize = Mathf.RoundToInt(40f * s);
            float width = 420f * s, h = 64f * s;
            Rect r = new((Screen.width - width) / 2f, 140f * s, width, h);
            GUI.Box(r, GUIContent.none, box);
            Vector2 size = style.CalcSize(new GUIContent(shown));
            GUI.Label(new Rect(r.x + (width - size.x) / 2f, r.y + (h - size.y) / 2f, size.x + 4f, size.y + 4f), shown, style);
        }
        catch { }
    }
}
