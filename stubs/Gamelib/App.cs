namespace Gamelib { }
