namespace FTPRushCore
{
    public static class Rush
    {
        public static string Hello() => "hi";
    }
}
