using System;
using UnityEngine;

  /** Handle the display of a gun in the near/far ranges.  Meet suspension and disappearing requirements as well.
   *  This is the code stump for this object type and in dire need of fleshing out... */
    public class Gun : Moveable
    {
      /** The amount of ammo in each magazine type. [0] should always be bullets. */
      public int[]     ammo;

      /** constructor */
  		public Gun() {
  		}

      /** constructor */
		  public Gun(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) : base(uid, entityName, wp, rot, grp) {
		    makeMagazines();
      }

      /** constructor */
		  public Gun(int uid, UInt16 entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) : base(uid, entityVocabularyId, wp, rot, grp) {
		    makeMagazines();
      }

      /** destructor */
		  ~Gun() { }



		  /** store state to supplied binary writer */
  		public override void store(TDLBinaryWriter bw) 
  		{
  			base.store(bw);

        // A count byte of 0 stands for no ammo array, and load turns it back into null.
        if(ammo == null || ammo.Length == 0) {
          bw.writeSByte(0); 
          return;
        }
        
        // Both the count and each ammo value are written as signed bytes, so values above 127 wrap
        // when cast.
        bw.writeSByte((SByte)ammo.Length); 
        for(int i=0; i < ammo.Length; ++i) {
          bw.writeSByte((SByte)ammo[i]);
        }
  		}

      /** restore state from supplied binary reader */
  		public override void load(TDLBinaryReader br) 
  		{
  			base.load(br);
  			
  			SByte cnt = br.readSByte();
  			
  			// Zero restores as null rather than an empty array.
  			if(cnt == 0) {
  			  ammo = null;
  			  return;
  			}
  			
			  // A negative count byte would make this allocation throw.
			  ammo = new int[cnt];
        for(int i=0; i < cnt; ++i) {
          ammo[i] = br.readSByte();
        }
        
  		}

      /** write state into the supplied Net message for transmission */
  		public override void writeNetCreateData(NetMsg m)
  		{
  			base.writeNetCreateData(m);

  			if(ammo == null || ammo.Length == 0) {
          m.writeSByte(0); 
          return;
        }
        
        m.writeSByte((SByte)ammo.Length); 
        for(int i=0; i < ammo.Length; ++i) {
          m.writeSByte((SByte)ammo[i]);
        }

   		}

      /** Okay we can read from a net created state, this informs us of our newborn objects birthday. (Date of creation). */
  		public override void readNetCreateData(NetMsg m, bool noSet) 
  		{
  			base.readNetCreateData(m, noSet);

  			// The ammo layout must match writeNetCreateData byte for byte.
  			SByte cnt = m.readSByte();
  			
  			if(cnt == 0) {
			  ammo = null;
  			  return;
  			}
  			// With noSet the bytes are still consumed, so later fields in the message stay
  			// aligned.
  			if(noSet) {
  			  for(int i=0; i < cnt; ++i) {
			    m.readSByte();
  			  }
  			  return;
  			}
  			
			  ammo = new int[cnt];
        for(int i=0; i < cnt; ++i) {
          ammo[i] = m.readSByte();
        }
  		}

      /** this function initializes the state to the number of magazines */
      public void makeMagazines() {
        // One slot per magazine type from the loot entry, each starting empty.
        ammo = new int[entity.lootEntry.magazineCount];
        for(int i=0; i < ammo.Length; ++i) {
          ammo[i] = 0;
        }
      }
      
      /** restore from inventory */
      private void setupFromInventory(PlayerInventoryItem g) {
        // Copies element by element, so the gun never shares an array with the inventory item.
        if(g.ammo == null || g.ammo.Length == 0) {
          ammo = null; return;
        }
        ammo = new int[g.ammo.Length];
        for(int i=0; i < ammo.Length; ++i) {
          ammo[i] = g.ammo[i];
        }
      }
      
      /** push to inventory */
      private void pushToInventory(PlayerInventoryItem g) {
        // An empty array is stored as null, the same as store and load do.
        if(ammo == null || ammo.Length == 0) {
          g.ammo = null; return;
        }
        g.ammo = new int[ammo.Length];
        for(int i=0; i < ammo.Length; ++i) {
          g.ammo[i] = ammo[i];
        }
      }
      
      
}     // gun
