using BRIBEVEL.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests : HostTest
	{
		[Fact]
		public void J3_BuildInfo()
		{
			UnityHost.Boot(typeof(BuildInfo).Assembly);

			Assert.Equal("1.4.2", BuildInfo.AppVersion);
			Assert.Equal("318", BuildInfo.BuildNumber);
			Assert.Equal("318", PlayerPrefs.GetString("LastRunBuildNumber"));
		}
	}
}
