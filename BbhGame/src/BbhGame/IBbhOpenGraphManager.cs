using BelviMex;
using BelviMex.CoreClasses;
using LgFacebookManager;

namespace BbhGame
{
	public abstract class IBbhOpenGraphManager : LgCoreManagerFsm
	{

		protected IBbhOpenGraphManager()
			: base() {}

		//  Prompts the user to share the story they bagged a monster buck
		public abstract void PromptMonsterBuckStory( string areaId );

		//  Prompts the user to share the story they leveled up
        public abstract void PromptLevelUpStory(string level);

		//  Prompts the user to share the story they won a gun.
		public abstract void PromptGunStory( string gun );

        public static void Load()
        {
            LgFacebookManager.ILgFacebookManager.Load();
            // Facebook's manager is loaded first because the share requests are sent through it.
            if (LgCoreLoader.GetCore().TryGetManager<IBbhOpenGraphManager>() == null)
            {
                BbhOpenGraphManagerImpl inst = new BbhOpenGraphManagerImpl();
                // Registers only if no manager of this type exists yet, so repeated calls keep the
                // first instance.
                LgCoreLoader.GetCore().RegisterManager(inst);
            }
        }

	}
}
