namespace GameEngine.Physics
{
    /// <summary>
    /// Keeps two particles of a VerletSystem at a fixed distance.
    /// </summary>
    public class VerletConstraint
    {
        /// <summary>
        /// The names of the two particles.
        /// </summary>
        public string A { get; set; }
        public string B { get; set; }
        public float RestLength { get; set; }
        public bool Visible { get; set; }

        public VerletConstraint(string a, string b, float restLength, bool visible)
        {
            A = a;
            B = b;
            RestLength = restLength;
            Visible = visible;
        }
    }
}
