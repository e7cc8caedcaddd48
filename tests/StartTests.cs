using Xunit;

public class StartTests
{
    [Fact]
    public void J1_FirstStartMakesANewCharacterOnTheHomePage()
    {
        using var play = new Play();
        string screen = play.Do("show");
        Assert.Contains("tab 0 Home", screen);
        Assert.Contains("MaxHP: \"5\"", screen);
        Assert.Contains("MaxMagic: \"5\"", screen);
        Assert.Contains("Money: \"10\"", screen);
        Assert.Contains("Attack: \"1\"", screen);
        Assert.Contains("Defense: \"0\"", screen);
        Assert.Contains("Level: \"1\"", screen);
        Assert.Contains("HPBar: 5 x Segment [green green green green green]", screen);
        Assert.Contains("HungerBar: 10 x Segment", screen);
        Assert.Matches("Face: image Face_[123]", screen);
        Assert.Contains("Mouth: image mouthHappy", screen);
    }
}
