/*
 * Builds a HUD canvas with a berry icon and five text renderers: a controls title and list, a
 * mission title and objective, and a berry counter. Init must run once to set the text data and
 * fill the canvas. After that, the other methods only change those renderers' text data. Update is
 * meant to run every frame, but it does nothing until StartMissionTextFadeOut starts the mission
 * text fade. The other methods swap the movement keys line, show or hide the controls, and rewrite
 * the berry count.
 */
using Celeste;
using Celeste.Mod.Celeste3DEngine;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities
{
    public class Forest3DWalkHUDBuilder
    {
        /// <summary>
        /// Public so the owner can reach the canvas that Init fills.
        /// </summary>
        public UICanvas canvas = new UICanvas();
        private TextRenderer controlsTitle = new TextRenderer();
        private TextRenderer controls = new TextRenderer();
        private TextRenderer MissionTitle = new TextRenderer();
        private TextRenderer MissionObjective = new TextRenderer();
        private TextRenderer berryCount = new TextRenderer();
        /// <summary>
        /// Only the movement line differs between keyboard layouts; it is put in front of
        /// controlsText. ZQSD is the AZERTY position of WASD.
        /// </summary>
        private string FRmove = "Move: ZQSD\n";
        private string ENmove = "Move: WASD\n";
        private string controlsText = "Look: Mouse / IJKL / Keys\n" +
                        "\n" +
                        "Toggle torchlight : B\n" +
                        "\n" +
                        "Toggle EN/FR layout : G\n" +
                        "Hide/Show Controls : H";
        /// <summary>
        /// Shared alpha of the mission title and objective, going from 1 down to 0.
        /// </summary>
        private float missionAlpha = 1;
        /// <summary>
        /// Set by StartMissionTextFadeOut and cleared by Update once the alpha is clamped below
        /// zero.
        /// </summary>
        private bool alphaDecreasing = false;
        /// <summary>
        /// Starts true because Init shows ENmove; UpdateControlsText relies on this to pick the
        /// opposite text.
        /// </summary>
        private bool englishLayout = true;

        public void Init()
        {
            // The constructor's scale and position are overwritten by the next two calls.
            UISprite berryIcon = new UISprite("UI/berry", new Vector2(960, 540), Vector2.One * 0.1f);
            berryIcon.SetScale(new Vector2(0.15f));
            berryIcon.SetPosition(new Vector2(60, 355));
            canvas.AddUISprite(berryIcon);


            TextData controlsTitleData = new TextData {
                position = new Vector2(45, 760),
                content = "Controls : ",
                shadowOffset = 3f,
                spacing = 8f,
                mainColor = Color.White,
                fontSize = 50,
                align = TextAlignment.LEFT
            };

            TextData controlsData = new TextData {
                position = new Vector2(45, 930),
                content = ENmove+controlsText,
                shadowOffset = 1.5f,
                spacing = 5.25f,
                mainColor = Color.White,
                fontSize = 25,
                align = TextAlignment.LEFT
            };

            TextData MissionTitleData = new TextData {
                position = new Vector2(960, 35),
                content = "MISSION : Find the lost berries",
                shadowOffset = 3f,
                shadowColor = Color.Black,
                spacing = 7f,
                align = TextAlignment.CENTER,
                fontSize = 55,
                lineHeightMult = 1f
            };

            TextData ObjectivesTextData = new TextData {
                position = new Vector2(960, 110),
                content = "Use the compass to find your way",
                shadowOffset = 2f,
                spacing = 6.25f,
                align = TextAlignment.CENTER,
                fontSize = 30
            };

            // The ": 2/7" text stays shown until SetBerryCounter is called.
            TextData berryData = new TextData
            {
                position = new Vector2(120, 330),
                content = ": 2/7",
                shadowOffset = 2f,
                spacing = 6f,
                mainColor = new Color(240, 63, 63),
                shadow = true,
                shadowColor = Color.Black,
                fontSize = 45,
                align = TextAlignment.LEFT
            };

            controlsTitle.SetData(controlsTitleData);
            controls.SetData(controlsData);

            MissionTitle.SetData(MissionTitleData);
            MissionObjective.SetData(ObjectivesTextData);

            berryCount.SetData(berryData);

              
            canvas.AddTextRenderer(controlsTitle);
            canvas.AddTextRenderer(controls);
            canvas.AddTextRenderer(MissionTitle);
            canvas.AddTextRenderer(MissionObjective);
            canvas.AddTextRenderer(berryCount);
        }

        public void Update() {
            if (alphaDecreasing && missionAlpha > 0f) {
                // Fades at 0.5 per second, so going from 1 to 0 takes about 2 seconds.
                missionAlpha -= Engine.DeltaTime / 2;

                // Clamps any overshoot to zero. If the alpha lands exactly on 0, the flag stays
                // set, but the outer missionAlpha > 0 check still stops the fade.
                if (missionAlpha < 0f) {
                    missionAlpha = 0f;
                    alphaDecreasing = false;
                }

                // Only these two renderers fade; the controls and berry counter keep full alpha.
                MissionTitle.textData.alpha = missionAlpha;
                MissionObjective.textData.alpha = missionAlpha;
            }
        }

        public void StartMissionTextFadeOut() {
            alphaDecreasing = true;
        }

        public void UpdateControlsText() {
            // The flag is flipped first, so the first call switches to the FR movement line.
            englishLayout = !englishLayout;
            controls.textData.content = englishLayout ? ENmove + controlsText : FRmove + controlsText;
        }

        public void ToggleControlsVisibility() {
            // Each renderer's visibility is flipped on its own, so the two stay matched only while
            // they start in the same state.
            controlsTitle.textData.visible = !controlsTitle.textData.visible;
            controls.textData.visible = !controls.textData.visible;
        }

        public void SetBerryCounter(int current) {
            // The total is fixed at 7; for example, current = 5 gives ": 5/7".
            berryCount.textData.content = ": " + current.ToString()+"/7";
        }
    }
}
