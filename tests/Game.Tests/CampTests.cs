using EVDENIX.Unity;
using Xunit;

public class CampTests
{
	[Fact]
	public void LogInParsesTheMoneyBuildingsAndCredentials()
	{
		Play.Camp();
		User user = Session.UserCurrent;
		Assert.False(string.IsNullOrEmpty(AuthenticationSystem.UserID));
		Assert.True(user.Bank.Get(CurrencyType.Freemium1) > 0);
		Assert.NotEmpty(user.m_storages);
		Assert.NotEmpty(user.m_mines);
		Assert.NotEmpty(user.m_camps);
	}
}
