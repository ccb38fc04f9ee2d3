/*
 * A template showing an abstract class and a subclass that overrides its one method with an empty
 * body and nests an empty state class.
 */
using BelviMex.CoreClasses;

namespace BelviMex
{
    public abstract class LgExample : LgBaseClass
    {
        public abstract void MyFunction();
    }
    class LgExampleImplementation : LgExample
    {
        int _MyInt;

        public override void MyFunction()
        {
        }

        private class MyState : LgFsmState<LgFsm>
        { }
    }


}
