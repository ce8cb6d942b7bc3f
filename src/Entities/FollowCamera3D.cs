/*
 * Each frame, this behaviour places its own transform at a fixed offset from a target camera,
 * measured along that camera's axes. It then copies the camera's rotation and subtracts 10 from
 * the X Euler component.
 */
using Celeste;
using Celeste.Mod.Celeste3DEngine;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities
{
    public class FollowCamera3D : Behaviour
    {
        public Camera3D targetCamera = null;

        public Vector3 offset = Vector3.Zero;

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);


            // Nothing moves until targetCamera is assigned.
            if (targetCamera != null)
            {
                var targetTransform = targetCamera.transform;

                // The offset is in camera space, so (0, 0, 2) puts this object 2 units along the
                // camera's Forward wherever it faces.
                Vector3 rotatedOffset = targetTransform.Right * offset.X +
                                        targetTransform.Up * offset.Y +
                                        targetTransform.Forward * offset.Z;


                transform.SetPosition(targetTransform.Position + rotatedOffset);

                transform.SetRotation(targetTransform.Rotation);
                Vector3 rotationEuler = transform.RotationEuler;
                rotationEuler.X -= 10;
                transform.SetRotation(rotationEuler);
            }
        }




    }
}
