// Stand-in for Farseer Physics' Contact: a touching pair of fixtures, handed to OnCollision.
namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        public Fixture FixtureA { get; internal set; }
        public Fixture FixtureB { get; internal set; }
        /// <summary>
        /// False when a handler refused the contact or one fixture is a sensor: no response.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
