
namespace NORDELIX.Tests;

public class SmokeTests
{
    [Fact]
    public void StartShowsTheMainPage()
    {
        using var phone = new PhoneSession();
        Assert.Contains("== MainPage", phone.Screen);
    }
}
