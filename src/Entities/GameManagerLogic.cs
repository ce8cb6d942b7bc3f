/*
 * Lets other code hook its own logic into this behaviour's Start and Update by assigning
 * delegates. Each delegate runs after the base call and is skipped while null.
 */
using Celeste;
using Celeste.Mod.Celeste3DEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;

namespace Celeste.Mod.SantasGifts25.Entities
{
    public class GameManagerLogic : Behaviour
    {
        public Action StartCall;
        public Action UpdateCall;

        public override void Start()
        {
            base.Start();
            StartCall?.Invoke();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            UpdateCall?.Invoke();
        }
    }
}
