[Collection("sample")]
public class SmokeTests(SampleRun run)
{
    [Fact]
    public void MainRunsOnTheSampleInstall() => Assert.Equal(0, run.Exit);
}
