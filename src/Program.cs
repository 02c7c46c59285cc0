namespace Assypeli
{
#if WINDOWS || XBOX
    static class Program
    {
        private static void Main(string[] args)
        {
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }
#endif
}
