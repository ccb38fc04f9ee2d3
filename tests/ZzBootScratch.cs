using System;
using System.Linq;
using BbhGame;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("Engine")]
    public class ZzBootScratch
    {
        private readonly ITestOutputHelper _Out;
        public ZzBootScratch(ITestOutputHelper output) { _Out = output; }

        [Fact]
        public void Scratch()
        {
            GameBoot boot = GameBoot.Start(FacebookAnswer.NotAsked);
            try
            {
                bool ok = boot.RunUntil(() => boot.bLoginFinished, 5);
                _Out.WriteLine("ok " + ok + " state " + boot.MainState);
                foreach (var l in boot.Log.Where(x => x.Contains("In State") || x.Contains("Exception"))) _Out.WriteLine(l.Split('\n')[0]);
                foreach (var l in boot.Errors.Where(x => x.Contains("CharacterPopup"))) _Out.WriteLine(string.Join("\n", l.Split('\n').Take(5)));
            }
            finally { boot.Stop(); }
        }
    }
}
