namespace FarseerPhysics { }
