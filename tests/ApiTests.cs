using System.Net.Http;
using Xunit;

namespace tests
{
    public class ApiTests
    {
        [Fact]
        public void Smoke()
        {
            Assert.Contains("statusCode", new HttpClient().GetStringAsync("http://127.0.0.1:8080/api/GetToken/GetToken?staffId=1").Result);
        }
    }
}
