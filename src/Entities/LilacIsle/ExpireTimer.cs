/*
 * Counts down a session-wide time budget on the HUD and, when it runs out, removes the player's
 * followers other than strawberries and keys. Two values are kept. RemainingMilliseconds drops on
 * every unpaused frame, while the session's FunRemaining is written only when a key count or the
 * respawn point changes, and then at one second below the live value. Each player spawn reloads
 * the live value from the session, so a death rewinds the countdown to the last stored value.
 * Render shows the live value large, with the stored value smaller below it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[Tracked]
public class ExpireTimer : Entity
{
    //previous counts to compare with current to see if a key has been picked up
    private Vector2? PreviousRespawn = null;
    private int PreviousMaddyKeyCount = 0;
    private int PreviousAlexKeyCount = 0;

    public MTexture bg = GFX.Gui["strawberryCountBG"];

    public long RemainingMilliseconds;
    private double partialTime;

    private Level level;
    public static float numberWidth;
    public static float spacerWidth;

    /// <summary>
    /// Updates the session value and the existing timer, or adds a timer if none is found; the
    /// first call also turns the UI flag on.
    /// </summary>
    public static void SetTimer(Level level, long millis) //long is the safest bet here
    {
        if (SantasGifts25Module.Session.FunUIActive)
        {
            SantasGifts25Module.Session.FunRemaining = millis;
            ExpireTimer et = level.Entities.FindFirst<ExpireTimer>();
            if (et != null)
                et.RemainingMilliseconds = millis;
            else
                level.Add(new ExpireTimer(level, millis));
        }
        else
        {
            SantasGifts25Module.Session.FunUIActive = true;
            SantasGifts25Module.Session.FunRemaining = millis;
            level.Add(new ExpireTimer(level, millis));
        }
    }

    /// <summary>
    /// For example, 1 h, 2 min, 3 s and 4 ms give ((1*60+2)*60+3)*1000+4 = 3723004 ms.
    /// </summary>
    public ExpireTimer(Level level, long hours, long minutes, long seconds, long millis) :
    this(level, ((((hours * 60L) + minutes) * 60L) + seconds) * 1000L + (millis))
    { }

    public ExpireTimer(Level level, long millis)
    {
        Position.X = 1920/2;
        Position.Y = 60f;
        RemainingMilliseconds = millis;
        Tag |= Tags.HUD | Tags.Global | Tags.Persistent | Tags.TransitionUpdate;

        // The handler is on a static event and is unsubscribed only in Removed.
        Everest.Events.Player.OnSpawn += Player_OnSpawn;
        CalculateBaseSizes();
        this.level = level;
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        Everest.Events.Player.OnSpawn -= Player_OnSpawn;
    }

    /// <summary>
    /// Rewinds to the stored value and drops any fractional millisecond; if the timer was running
    /// and the stored value is already 0, storing again raises the failure flag.
    /// </summary>
    private void Player_OnSpawn(Player a)
    {
        bool wasRunning = RemainingMilliseconds > 0;
        RemainingMilliseconds = SantasGifts25Module.Session.FunRemaining;
        partialTime = 0;
        if (wasRunning && RemainingMilliseconds <= 0)
            StoreTimeToSession();
    }

    private void StoreTimeToSession() //works on key and respawn
    {
        // Stores one second less than the live value: 5300 becomes 4300 and 800 becomes 0. Only a
        // live value of 0 or less raises the failure flag, so 800 stores 0 without it.
        SantasGifts25Module.Session.FunRemaining = Math.Max(0, RemainingMilliseconds - 1000);

        if (RemainingMilliseconds <= 0)
        {
            SantasGifts25Module.Session.ProcFailureMessage = true;
            (Engine.Scene as Level).Session.DoNotLoad.Add(new EntityID("d-bedroom", 948)); //shortcut to final cs room
        }
    }

    public override void Update()
    {
        if (level == null)
        {
            //the timer can get confused on where its on when grabbing a boost so reload it here if missing scene
            level = Engine.Scene as Level;
            return;
        }

        //exit early
        if (level.Transitioning || level.InCutscene
            || (SantasGifts25Module.Session.FunRemaining <= 0 && RemainingMilliseconds <= 0)
            || SantasGifts25Module.Session.FunUIComplete)
            return;
        
        int maddyCount = level.Session.Keys.Count();
        int alexCount = SantasGifts25Module.Session.AgentKeys.Count();
        // Checking the counts every frame catches a key picked up by either the player or the
        // NavAgent.
        if (PreviousMaddyKeyCount != maddyCount || PreviousAlexKeyCount != alexCount)
        {
            StoreTimeToSession();
        }

        PreviousMaddyKeyCount = maddyCount;
        PreviousAlexKeyCount = alexCount;


        // PreviousRespawn starts as null, so the first active frame stores the time; a frame with
        // a respawn change skips the countdown.
        if (PreviousRespawn != level?.Session?.RespawnPoint)
        {
            StoreTimeToSession();
            PreviousRespawn = level?.Session?.RespawnPoint;
            return;
        }

        if (RemainingMilliseconds == 0 || level.Paused)
            return;

        // Fractional milliseconds carry over between frames. At 1/60 s per frame, the first frame
        // takes 16 ms and keeps 0.667, and the next takes 17 and keeps 0.333.
        partialTime += Engine.DeltaTime * 1000d;
        long diff = (long)partialTime;
        if (diff > 0)
        {
            partialTime -= diff;
            RemainingMilliseconds -= diff;
        }

        // Runs only on the frame the countdown reaches zero, since from then on the check for 0
        // above returns early.
        if (RemainingMilliseconds <= 0)
        {
            RemainingMilliseconds = 0;
            // The session is written here only if it already holds 0; otherwise the next spawn
            // reloads the stored positive value.
            if (SantasGifts25Module.Session.FunRemaining <= 0)
                StoreTimeToSession();

            Audio.Play("event:/SC2020_heartShard_get");
            Audio.Play("event:/char/madeline/death");
            (Scene as Level).Flash(Color.White, true);

            Player player = level.Tracker.GetEntity<Player>();
            if (player == null || player.Dead) return;

            //take care of victims
            foreach (Follower follower in player.Leader.Followers)
            {
                if (follower.Entity is Strawberry || follower.Entity is Key)
                    continue;

                Entity holdable = follower.Entity;
                holdable.RemoveSelf();
                Entity dummy = new Entity(holdable.Center);
                Sprite dumb = GFX.SpriteBank.Create("boosterRed");
                dumb.Play("pop", false, false);
                dumb.OnFinish += (string _) => dummy.RemoveSelf();
                dummy.Add(dumb);

                Scene.Add(dummy);
            }
        }
    }
    /// <summary>
    /// numberWidth keeps the widest digit so that every digit gets the same slot; it is never
    /// reset, so it can only grow.
    /// </summary>
    public static void CalculateBaseSizes()
    {
        PixelFont pixelFont = Dialog.Languages["english"].Font;
        float fsize = Dialog.Languages["english"].FontFaceSize;
        PixelFontSize gonUseFontSize = pixelFont.Get(fsize);

        for (int i = 0; i < 10; i++)
        {
            float len = gonUseFontSize.Measure(i.ToString()).X;
            if (len > numberWidth)
                numberWidth = len;
        }

        spacerWidth = gonUseFontSize.Measure('.').X;

    }
    /// <summary>
    /// Gives each character a fixed slot (width + 4) * scale wide and draws it centered and
    /// bottom-aligned, so the text doesn't shift as digits change. From the first '.' onward,
    /// characters are drawn at 0.7 scale and 5 * scale higher. ':', '.' and the smaller characters
    /// use the faint color, which is halfway to black.
    /// </summary>
    public static void DrawTime(Vector2 position, string timeString, Color col, float scale = 1f, float alpha = 1f)
    {
        PixelFont pixelFont = Dialog.Languages["english"].Font;
        float fsize = Dialog.Languages["english"].FontFaceSize;
        float curScale = scale;
        float x = position.X;
        float y = position.Y;
        Color textColor = col * alpha;
        Color faintColor = Color.Lerp(col, Color.Black, 0.5f) * alpha;
        for (int i = 0; i < timeString.Length; i++)
        {

            char c = timeString[i];

            if (c == '.')
            {
                curScale = scale * 0.7f;
                y -= 5f * scale;
            }


            float len = ((c == ':' || c == '.') ? spacerWidth : numberWidth);

            Color charCol = c == ':' || c == '.' || curScale < scale ? faintColor : textColor;
            pixelFont.DrawOutline(fsize, c.ToString(), new Vector2(x + (len + 4f) * curScale / 2f, y), new Vector2(0.5f, 1f), Vector2.One * curScale, charCol, 2f, Color.Black);
            x += (len + 4f) * curScale;
        }
    }

    public override void Render()
    {
        base.Render();

        TimeSpan currS = TimeSpan.FromMilliseconds(SantasGifts25Module.Session.FunRemaining);
        // The stored value always shows hours and leaves out milliseconds, so 4300 ms reads
        // 0:00:04.
        string sesTimeString = ((int)currS.TotalHours) + ":" + currS.ToString(@"mm\:ss");

        TimeSpan timeS = TimeSpan.FromMilliseconds(RemainingMilliseconds);
        int hrs = (int)timeS.TotalHours;
        // Hours appear only from one hour up: 3723004 ms reads 1:02:03.004 and 65432 ms reads
        // 01:05.432.
        string timeString = hrs > 0 ? hrs + timeS.ToString(@"\:mm\:ss\.fff") : timeS.ToString(@"mm\:ss\.fff");

        Color fontColor = RemainingMilliseconds <= 0 ? Color.Pink : SantasGifts25Module.Session.FunUIComplete ? Color.LightGreen : Color.White; 

        bg.Draw(new Vector2(X + 20 - 135, Y), new Vector2(0.5f, 0));
        bg.Draw(new Vector2(X - 20 - 135, Y), Vector2.Zero, Color.White, 1, 0, SpriteEffects.FlipHorizontally);

        DrawTime(new Vector2(X - 135, Y + 44), timeString, fontColor);

        bg.Draw(new Vector2(X - 12 - 81, Y + 37), Vector2.Zero, Color.White, 0.6f, 0, SpriteEffects.FlipHorizontally);
        bg.Draw(new Vector2(X + 12 - 81, Y + 37), Vector2.Zero, Color.White, 0.6f);


        DrawTime(new Vector2(X - 81, Y + 40 + 44 * 0.6f), sesTimeString, fontColor, 0.6f, 0.6f);
    }
}
