/*
 * Animates one material value over time by sampling a Curve. PreRender advances a position in
 * seconds through a cycle of length plus pause. It samples the curve across the length, holds the
 * curve's end value through the pause, and writes strength times the sample into the chosen vector
 * components. ParameterCurve writes a named Vector4 material parameter, and ColourCurve overrides
 * SetResult to write the material colour instead.
 */
using System;
using Mogre;
using Realmforge.Util.Data;

namespace Miyagi.Core.Materials
{
    public class ParameterCurve
    {
        public string Name
        {
            get { return name; }
        }

        public string Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        public Curve Curve
        {
            get { return curve; }
        }

        protected string name;
        protected MiyagiMaterial material;
        private string parameter;
        protected int[] components;
        protected Curve curve;
        protected float length;
        protected float pause;
        protected float strength;
        /// <summary>
        /// Null until the first PreRender, which then starts the cycle at position zero; Restart
        /// clears it so the next PreRender starts over.
        /// </summary>
        private int? startTimeMilliseconds = null;
        private int lastUpdateMilliseconds = 0;
        private float lastPosition = 0;

        public ParameterCurve(string name, MiyagiMaterial material, string parameter, int[] components, Curve curve, float length, float pause, float strength)
        {
            this.name = name;
            this.material = material;
            this.parameter = parameter;
            this.components = components;
            this.curve = curve;
            this.length = length;
            this.pause = pause;
            this.strength = strength;
        }

        public void UpdateOptions(float length, float pause, float strength)
        {
            if (this.length == length && this.pause == pause) // only update strength which is no change of the logic.
            {
                this.strength = strength;
                return;
            }

            // The position keeps its fraction of the phase it is in. Example: at 1.5 s of a 2 s
            // length, a new length of 4 moves it to 3 s. A position in the pause is rescaled
            // within the new pause and placed after the new length.
            if (lastPosition < this.length)
            {
                lastPosition = (lastPosition / this.length) * length;
            }
            else
            {
                lastPosition = ((lastPosition - this.length) / this.pause) * pause + length;
            }

            this.length = length;
            this.pause = pause;
            this.strength = strength;
        }

        public void PreRender(int millisecondsAbsolute)
        {
            if (!startTimeMilliseconds.HasValue)
            {
                lastPosition = 0;
                startTimeMilliseconds = lastUpdateMilliseconds = millisecondsAbsolute;
            }

            // Elapsed time is measured from the previous call, not from the start time, so a
            // change of length or pause continues from the rescaled position.
            int diff = millisecondsAbsolute - lastUpdateMilliseconds;
            if (millisecondsAbsolute < lastUpdateMilliseconds)
            {
                // accept timer's wrapping
                diff = (int)(millisecondsAbsolute + UInt32.MaxValue + 1 - lastUpdateMilliseconds);
            }

            float animationLength = length + pause;

            // Example: length 2 and pause 1 give a 3 s cycle; at 2.9 s, a further 200 ms wraps the
            // position to 0.1 s.
            lastPosition = (lastPosition + diff * 0.001f) % animationLength;

            float sample;

            if (lastPosition < length)
            {
                // The curve is read on 0 to 1 across the active length.
                sample = curve.Evaluate(lastPosition / length) * strength;
            }
            else // pause
            {
                sample = curve.Evaluate(1) * strength;
            }

            SetResult(sample);

            lastUpdateMilliseconds = millisecondsAbsolute;
        }

        public void Restart()
        {
            startTimeMilliseconds = null;
        }

        protected virtual void SetResult(float sample)
        {
            // The current value, with Vector4.ZERO passed as the default, is read and only the
            // listed indices are overwritten, so the other components keep their values.
            Vector4 par = material.GetParameter(parameter, Vector4.ZERO);
            foreach (int i in components)
            {
                par[i] = sample;
            }
            material.SetParameter(parameter, par);
        }

        public virtual ParameterCurve Clone(MiyagiMaterial newParent)
        {
            // The components array and curve are passed by reference, so the clone shares them
            // with this instance.
            return new ParameterCurve(name, newParent, parameter, components, curve, length, pause, strength);
        }
    }

    public class ColourCurve : ParameterCurve
    {
        public ColourCurve(string name, MiyagiMaterial material, int[] components, Curve curve, float length, float pause, float strength)
            : base(name, material, null, components, curve, length, pause, strength)
        {
        }

        protected override void SetResult(float sample)
        {
            Vector4 colour = material.Colour;
            foreach (int i in components)
            {
                colour[i] = sample;
            }
            material.Colour = colour;
        }

        public override ParameterCurve Clone(MiyagiMaterial newParent)
        {
            return new ColourCurve(name, newParent, components, curve, length, pause, strength);
        }
    }
}
