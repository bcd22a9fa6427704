using Talnotix.Exceptions;
using Xunit;

namespace Talnotix.Tests.DataTransfer
{
    public class ExceptionHelperTests
    {
        [Fact]
        public void WaitTimeIsReadFromTheMessage()
        {
            Assert.Equal(30, ExceptionHelper.GetTime("Retry after 30 seconds please."));
        }
    }
}
