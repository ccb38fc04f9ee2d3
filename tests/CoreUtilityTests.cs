/*
 * Checks four core utilities through their public members: LgFastList, LgObjectPool,
 * LgGameObjectPool and LgCodeProfiler. The pool tests create engine objects, so each one runs
 * between TestCore.Start and TestCore.Stop, with Stop in a finally block so a failed assert still
 * tears the core down. The profiler test does not start the core. Instead it calls
 * StandInEngine.Reset before and after, so the frame time it measures starts from a clean engine.
 */
using System.Collections.Generic;
using System.Linq;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never overlap other
    /// "Engine" tests that use the same static engine and core.
    /// </summary>
    [Collection("Engine")]
    public class CoreUtilityTests
    {
        /// <summary>
        /// A reference type with a mutable field, so the pool test can tell instances apart and see
        /// whether a reused element keeps its old state.
        /// </summary>
        private class Bullet
        {
            public int Shots;
        }

        [Fact]
        public void FastListAddsRemovesAndIndexes()
        {
            LgFastList<string> list = new LgFastList<string>(4);
            Assert.True(list.Add("a"));
            Assert.True(list.Add("b"));
            Assert.True(list.Add("c"));
            Assert.Equal(3, list.Count);
            Assert.Equal(new[] { "a", "b", "c" }, list.GetValuesArray());

            // Removing a missing element returns false rather than throwing, which is why the
            // second Remove of "b" is false.
            Assert.True(list.Remove("b"));
            Assert.False(list.Remove("b"));
            Assert.False(list.Contains("b"));
            // After "b" is removed, "c" moves to index 1, so the remaining elements keep their
            // order.
            Assert.Equal(new[] { "a", "c" }, new[] { list[0], list[1] });

            Assert.Equal("a", list.GetFirstElement());
            // RemoveFirstElement hands back the element it took off, here "a", leaving only "c".
            Assert.Equal("a", list.RemoveFirstElement());
            Assert.Equal(new[] { "c" }, list.GetValuesArray());
            list.Clear();
            // On an empty list RemoveFirstElement returns null (the default for string) instead of
            // throwing.
            Assert.Null(list.RemoveFirstElement());
            Assert.Empty(list.GetValuesArray());
        }

        [Fact]
        public void ObjectPoolReusesReturnedElementsAndGrowsPastItsStart()
        {
            TestCore.Start();
            try
            {
                // Three uses take every available element, so GetAvailableCount reads 0 and the
                // three instances are distinct.
                LgObjectPool<Bullet> pool = new LgObjectPool<Bullet>(2, 3);
                Bullet first = pool.UseElement();
                first.Shots = 5;
                Bullet second = pool.UseElement();
                Bullet third = pool.UseElement();
                Assert.Equal(3, pool.GetActiveCount());
                Assert.Equal(0, pool.GetAvailableCount());
                Assert.Equal(3, new HashSet<Bullet>(new[] { first, second, third }).Count);

                pool.ReturnElement(first);
                // A returned element is handed out again as the same object, and its Shots is
                // still 5, so the pool does not reset fields on reuse.
                Assert.Same(first, pool.UseElement());
                Assert.Equal(5, first.Shots);
                // Worked count: three elements are active and none is free, so this use makes a
                // new element and the pool holds 4 in all.
                pool.UseElement();
                Assert.Equal(4, pool.GetAllElements().Length);

                pool.ReturnAll();
                Assert.Equal(0, pool.GetActiveCount());
                Assert.Equal(4, pool.GetAvailableCount());
                Assert.Empty(pool.GetActiveElements());
                // Contains still finds an element after ReturnAll, so it looks at free elements as
                // well as active ones.
                Assert.True(pool.Contains(third));
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void GameObjectPoolClonesTheTemplateWithNewUidsAndResetsReturnedObjects()
        {
            TestCore.Start();
            try
            {
                // The template sits under holder at local position (1, 2, 3) and has UID 500.
                // Clones are later checked against each of these.
                GameObject holder = new GameObject("Effects");
                GameObject template = new GameObject("Firework");
                template.transform.parent = holder.transform;
                template.transform.localPosition = new Vector3(1f, 2f, 3f);
                template.AddComponent<LgUniqueId>().UniqueId = 500;
                LgGameObjectPool pool = new LgGameObjectPool("FireworkPool", template, false, 2, 10);
                Assert.False(template.activeSelf);
                // Creating the pool deactivates the template and leaves 2 clones ready. The third
                // UseElement below goes past that number.
                Assert.Equal(2, pool.GetAvailableCount());

                GameObject a = pool.UseElement();
                GameObject b = pool.UseElement();
                GameObject c = pool.UseElement();
                Assert.True(a.activeSelf && b.activeSelf && c.activeSelf);
                Assert.Equal(3, new[] { a.name, b.name, c.name }.Distinct().Count());
                Assert.StartsWith("FireworkPool_", a.name);
                int[] uids = new[] { a, b, c }.Select(LgUniqueId.GetUID).ToArray();
                Assert.Equal(3, uids.Distinct().Count());
                // Every clone gets its own UID, and none of them reuses the template's 500.
                Assert.DoesNotContain(500, uids);
                Assert.Same(holder.transform, a.transform.parent);

                // The clone is moved away from holder and to the origin before it is returned. The
                // asserts that follow show ReturnElement restoring the parent and the position (1,
                // 2, 3) and deactivating it.
                a.transform.parent = null;
                a.transform.localPosition = Vector3.zero;
                pool.ReturnElement(a);
                Assert.False(a.activeSelf);
                Assert.Same(holder.transform, a.transform.parent);
                Assert.Equal(new Vector3(1f, 2f, 3f), a.transform.localPosition);
                // Both sides are ordered by name because only the set of active elements is
                // checked, not its order.
                Assert.Equal(new[] { b, c }.OrderBy(g => g.name), pool.GetActiveElements().OrderBy(g => g.name));

                pool.Destroy();
                // The clones count as null only after this frame has run following Destroy.
                // Unity's == reports destroyed objects as null.
                StandInEngine.Frame();
                Assert.True(a == null && b == null && c == null);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void ProfilerAddsUpNamedSamplesOverFrames()
        {
            StandInEngine.Reset();
            LgCodeProfiler profiler = new LgCodeProfiler();
            profiler.StartSample("Load");
            profiler.StartSample("Parse");
            StandInEngine.RunFrames(3, 0.1f);
            profiler.EndSample("Parse");
            // Exists is true only for a sample that has been started and not yet ended: "Load" is
            // still open, while "Parse" has just been closed.
            Assert.True(profiler.Exists("Load"));
            Assert.False(profiler.Exists("Parse"));
            profiler.StartSample("Parse");
            StandInEngine.RunFrames(2, 0.1f);
            profiler.EndSample("Parse");
            profiler.EndSample("Load");

            // Worked totals: "Parse" gets 3 × 0.1 s plus 2 × 0.1 s = 0.5 s over its two runs, and
            // "Load" spans all five frames, also 0.5 s. Both are compared to 3 decimals.
            Assert.Equal(0.5f, profiler.GetSample("Parse"), 3);
            Assert.Equal(0.5f, profiler.GetSample("Load"), 3);
            Assert.Equal(new[] { "Load", "Parse" }, profiler.GetSampleNames().OrderBy(n => n));
            // PrintResults gives a JSON object keyed by sample name with the seconds as a number,
            // so it can be read back as a dictionary.
            LgJsonDictionary printed = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(profiler.PrintResults(), LgJsonNode.Permissions.READONLY, true);
            Assert.Equal(0.5, printed.GetValue<double>("Parse", 0), 3);

            profiler.Reset();
            Assert.Empty(profiler.GetSampleNames());
            StandInEngine.Reset();
        }
    }
}
