namespace _20110507LT
{
    /// <summary>
    /// Angles in radians shared between the UI-thread animation and the render thread.
    /// </summary>
    public static class State
    {
        public static float sliderYawVal = 0.0f;
        public static float sliderPitchVal = 0.0f;
        /// <summary>
        /// Nothing changes it, so the cube does not roll.
        /// </summary>
        public static float sliderRollVal = 0.0f;
    }

}
