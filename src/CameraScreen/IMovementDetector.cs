/*
 * Exposes a rotation and a translation reading, plus disposal of the detector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.CameraScreen
{
    interface IMovementDetector
    {
        float Rotation { get; }
        Vector3 Translation { get; }

        void Dispose();
    }
}
