using Xunit;
public class SmokeTests { [Fact] public void Works() => Assert.Equal("hi", FTPRushCore.Rush.Hello()); }
