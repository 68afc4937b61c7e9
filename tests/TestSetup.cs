using UnityEngine;
using Xunit;

// The engine state is static, so tests run one at a time, each from a fresh engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    protected EngineTest() => Host.Reset();
}
