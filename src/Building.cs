using System;
using System.Collections.Generic;
using UnityEngine;

/** Buildings are the only ImmobileObject at this time and they require a little bit of extra care. Basically
 *  buildings have a children we want to link up to for doors.*/

/** doorway objects are marked with the 'doorway' tag and have the DoorCollisionHandler script. Buildings
 *  will take them in the order they are found in B's transform graph (first child of the root, then each of
 *  their children, etc.)
 *
 *  the script has the rotation state and life points for the door.
 *
 *  When a door is inflicted with damage, clients need to be told so the new state of the door is updated. */

    internal class DoorState
    {
      public float  hingeAngle = 0;
      public float  hitPoints = 100;
    }  // DoorState


    public class Building : WorldObject
    {
      /// <summary>
      /// The two lists line up by index: slot n in each is the nth doorway found in traversal
      /// order, and that index is also the door index sent in packets.
      /// </summary>
      private List<DoorCollisionHandler> doorwayScripts = new List<DoorCollisionHandler>();
      private List<DoorState> doorwayStates = new List<DoorState>();
      
      /** constructor */
  		public Building() 
  		{
  		}

      /** constructor */
		  public Building(int uid, string prefabName, WorldPosition wp, Quaternion rot) : base(uid, prefabName, wp, rot, eWorldObjectGroup.eWorldObjectGroup_NearDynamic) {
        presetupDoors();
      }

      /** constructor */
		  public Building(int uid, UInt16 entityVocabularyId, WorldPosition wp, Quaternion rot) : base(uid, entityVocabularyId, wp, rot, eWorldObjectGroup.eWorldObjectGroup_NearDynamic) {
        presetupDoors();
      }

      public static int NO_FLOOR = -99;

      /** create the Unity GameObject for this instance */
      public override GameObject InstantiateGameObject(ref bool madeObject){
        // The doors can only be linked after the base call has created the avatar.
        GameObject  ret = base.InstantiateGameObject(ref madeObject);
        
        linkupDoors();
        
        return ret;
      }
      
      /** destroy the Unity GameObject for this instance */
      public override bool DestroyGameObject(){
        // The live door states are kept so a new avatar can take them back through linkupDoors.
        syncDoorStateFromDoorCollisionHandlers();
        doorwayScripts.Clear();
        return base.DestroyGameObject();
      }
      
      
      /** used when buildings are created or restored, setup the door scripts and link them for playing and 
       *  network updates/prediction. */
        public void linkupDoors()
        {
          doorwayScripts.Clear();
          
          // Without an avatar, or with doors off, the script list stays empty and door packets are
          // ignored.
          if(!avatar || !ContentGen.doDoors) {
            return;
          }
          setupDoors();
        }  // linkupDoors
        
        
        /** pass the job of finding a window blind at the position to the nth level child. */
        public GameObject findWindowBlindAt(WorldPosition wp)
        {
          // Child positions are compared with this converted position, so both must be in the same
          // client space.
          Vector3  localPos = wp.toClient();
          
          // walk the existing children
          foreach(Transform childTransform in avatar.transform) {
            
            if(childTransform.gameObject.CompareTag("WindowBlinds")) {
              Vector3  curVec = childTransform.position;
              
              if(MathHelpers.Vector3NearlyEqual(ref curVec, ref localPos)) {
                return childTransform.gameObject;
              }
            }
           
            // search all the children of this child for matching(and hence no need to walk their children
            GameObject  curObj;
            
            // The recursion has no depth limit here, unlike the door search.
            curObj = _findWindowBlindAt(childTransform, ref localPos);
            if (curObj) { return curObj; }  // if we found it, we're done
          }
          
          return null;       
        }  // findWindowBlindAt
        
        
      /** do the actual searching for a window blind at the point provided.  This function is recursive
       *  and examines any node with the "WindowBlinds" tag */
        private GameObject _findWindowBlindAt(Transform t, ref Vector3 localPos)
    
        {
          foreach(Transform childTransform in t) {
            if(childTransform.gameObject.CompareTag("WindowBlinds")) {
              Vector3  curVec = childTransform.position;
              if(MathHelpers.Vector3NearlyEqual(ref curVec, ref localPos)) {
                return childTransform.gameObject;
              }
            }
            
            GameObject    curObj = _findWindowBlindAt(childTransform, ref localPos);
            if(curObj) { return curObj; }  // if we found it, we're done
          } // foreach
          
          // if we couldn't find one we return null
          return null;
        }  // _findWindowBlindAt        
        
      /** pass the job of finding a window at the position to the nth level child. */
        public GameObject findWindowAt(WorldPosition wp)
        {
          Vector3  localPos = wp.toClient();
          
          // walk the existing children
          foreach(Transform childTransform in avatar.transform) {
            
            if(childTransform.gameObject.CompareTag("Window")) {
              Vector3  curVec = childTransform.position;
              
              if(MathHelpers.Vector3NearlyEqual(ref curVec, ref localPos)) {
                return childTransform.gameObject;
              }
            }
           
            // search all the children of this child for matching(and hence no need to walk their children
            GameObject  curObj;
            
            curObj = _findWindowAt(childTransform, ref localPos);
            if (curObj) { return curObj; }  // if we found it, we're done
          }
          
          return null;       
        }  // findWindowAt
        
        
      /** do the actual searching for a window at the point provided.  This function is recursive
       *  and examines any node with the "Window" tag */
        private GameObject _findWindowAt(Transform t, ref Vector3 localPos)
    
        {
          foreach(Transform childTransform in t) {
            if(childTransform.gameObject.CompareTag("Window")) {
              Vector3  curVec = childTransform.position;
              if(MathHelpers.Vector3NearlyEqual(ref curVec, ref localPos)) {
                return childTransform.gameObject;
              }
            }
            
            GameObject    curObj = _findWindowAt(childTransform, ref localPos);
            if(curObj) { return curObj; }  // if we found it, we're done
          } // foreach
          
          // if we couldn't find one we return null
          return null;
        }  // _findWindowAt        
      
      /** do the searching of the graph to find door scripts. */
        private void setupDoors() {
          // walk the 'WorldObject'
          
          int  count = 0;
          foreach(Transform childTransform in avatar.transform) {
            bool  comp = childTransform.gameObject.CompareTag("doorway");
            
            if(comp == true) {
              DoorCollisionHandler data = childTransform.gameObject.GetComponentInChildren<DoorCollisionHandler>();
              DebugConsole.Assert(data != null, "Doorways must have the DoorCollisionHandler script. prefab " + entity.entityName + ", door prefab " + childTransform.gameObject.name);
              
              doorwayScripts.Add(data);
              
              // Doors beyond the stored state count keep the values their script already has.
              if(count < doorwayStates.Count) {
                data.hingeAngle = doorwayStates[count].hingeAngle;
                data.hitPoints  = doorwayStates[count].hitPoints;
              }
              
              count++;
            }

            // The depth limit of 10 must equal the one in presetupDoors, or the two walks count a
            // different set of doors.
            _setupDoors(childTransform.transform, 10, ref count);
          }
          
          // Indices are numbered only after the full walk, so doorIdx always equals the position
          // in doorwayScripts.
          count = 0;
          foreach(DoorCollisionHandler dch in doorwayScripts) {
            dch.doorIdx = count;
            count++;
          }
        }
        
    
      
        /** do the actual searching of the graph to find door scripts.  This function is recursive
         *  and will go 'depthMax' nodes deep on the tree, examining any node with the "doorway" tag */
        private void _setupDoors(Transform trans, int depthMax, ref int n) {
          
          foreach(Transform childTransform in trans) {
            bool  comp = childTransform.gameObject.CompareTag("doorway");
            
            if(comp == true) {
              DoorCollisionHandler data = childTransform.gameObject.GetComponentInChildren<DoorCollisionHandler>();
              DebugConsole.Assert(data != null, "Doorways must have the DoorCollisionHandler script. prefab " + entity.entityName + ", door prefab " + childTransform.gameObject.name);
              
              doorwayScripts.Add(data);
              
              if(n < doorwayStates.Count) {
                data.hingeAngle = doorwayStates[n].hingeAngle;
                data.hitPoints  = doorwayStates[n].hitPoints;
              }
              
              n++;
            }
            
            if(depthMax > 0) {
              _setupDoors(childTransform, depthMax-1, ref n);
            }
          }  // foreach
        }  // _setupDoors
        
      
        /** This is used before we actually have a set of doors to gather state from, so we just make
         *  all doors locked and full hp. This is used withing the 'building creation' code path. */
        private void presetupDoors() {
          // States come from the prefab rather than the instance, so this works before any avatar
          // exists. Every door starts at hinge 0 with 100 hit points.
          doorwayStates.Clear();
          
          // With no entity or prefab the list stays empty. Doors then keep their script values,
          // and store writes a count of zero.
          if(entity==null || entity.prefab==null) {
            if(entity==null) {
              Debug.Log("Invalid door setup for building (invalid entity name?)");
            } else {
              Debug.Log("Invalid door setup for building " + entity.entityName);
            }
            return;
          }
          
          foreach(Transform childTransform in entity.prefab.transform) {
            bool  comp = childTransform.gameObject.CompareTag("doorway");
            
            if(comp == true) {
              DoorState    ds = new DoorState();
              ds.hingeAngle = 0;
              ds.hitPoints = 100;
              doorwayStates.Add(ds);
            }
            
            _presetupDoors(childTransform.transform, 10);
          } // foreach
          doorwayStates.TrimExcess();
        }  // presetupDoors
        
        private void _presetupDoors(Transform trans, int depthMax) {
          
          foreach(Transform childTransform in trans) {
            bool  comp = childTransform.gameObject.CompareTag("doorway");
            
            if(comp == true) {
              DoorState    ds = new DoorState();
              ds.hingeAngle = 0;
              ds.hitPoints = 100;
              doorwayStates.Add(ds);
            }
            
            if(depthMax > 0) {
              _presetupDoors(childTransform, depthMax-1);
            }
          }  // foreach
        }  // _presetupDoors        
        
        public void syncDoorStateFromDoorCollisionHandlers() {      
          int count = 0;
          
          foreach(DoorCollisionHandler data in doorwayScripts) {
            if(count < doorwayStates.Count) {
              doorwayStates[count].hingeAngle = data.hingeAngle;
              doorwayStates[count].hitPoints  = data.hitPoints;
            }
            
            ++count;
          }  // foreach
        }  // syncDoorStateFromDoorCollisionHandlers


      /** store the object state into the supplied binary writer */
  		public override void store(TDLBinaryWriter bw)  
  		{
        // Copies the live door scripts into the states first, so the save reflects the current
        // hinge angles and damage.
        syncDoorStateFromDoorCollisionHandlers();

  			base.store(bw);

        // The count is written as UInt16, so more than 65535 doors would wrap.
        bw.writeUShort((UInt16)(doorwayStates.Count));
        foreach(DoorState ds in doorwayStates) {
          bw.writeFloat(ds.hingeAngle);
          bw.writeFloat(ds.hitPoints);
        }
  		}

      /** load the object state from the supplied binary reader */
  		public override void load(TDLBinaryReader br)  
  		{
  			base.load(br);
  			UInt16 doorwayStatesCount = br.readUShort();
  			
  			// old doors are harder to manage, just set new ones
  			presetupDoors();
  			
  			int i = 0;
  			foreach(DoorState ds in doorwayStates) {
          // Stops once the stored entries are used up (none when the prefab was missing at save
          // time), so the reader never reads past this object's data.
          if(i >= doorwayStatesCount) break;
  				ds.hingeAngle = br.readFloat();
  				ds.hitPoints = br.readFloat();
  				++i;
  			}
  			
  			// Stored entries beyond the prefab's door count are read and discarded to keep the
  			// stream aligned for whatever follows.
  			while(i < doorwayStatesCount) {
  				br.readFloat();
  				br.readFloat();
  				++i;
  			}
			}
			
      /** write the object state into the supplied NetMsg */
  		public override void writeNetCreateData(NetMsg m)
  		{
  			base.writeNetCreateData(m);
   		}
   		
   		/** read the object state from the supplied NetMsg */
  		public override void readNetCreateData(NetMsg m, bool noSet) 
  		{
  			base.readNetCreateData(m, noSet);
  		}


       
        /** static callable from a packet, this updates the door specified in the packet */
        public static void updateDoorFromPacket(int buildingUid, int doorIdx, float targetHingeDeg, bool forceHingeAngle) {
          WorldObject  w = WorldObject.findWorldObjectByUid(buildingUid);
          // Unknown uids and non-building objects are ignored.
          if(!w || !w.entity.isBuilding ) { 
            return;
          }
          
          Building  B = w as Building;
          B._updateDoorFromPacket(doorIdx, targetHingeDeg, forceHingeAngle);
        } // updateDoorFromPacket
        
        /** given a door index (order of finding their scripts matters), update it */
        private void _updateDoorFromPacket(int doorIdx, float targetHingeDeg, bool forceHingeAngle) {
          // An index outside the linked doors is dropped. This also happens when no avatar is
          // linked.
          if(doorIdx < 0 || doorIdx >= doorwayScripts.Count) {
            return;
          }
          
          DoorCollisionHandler   doorCollisionData = doorwayScripts[doorIdx];
          doorCollisionData.updateDoorFromPacket(targetHingeDeg, forceHingeAngle);
        }  // _updateDoorFromPacket
        
        /** Returns the altitude at the given point (NO_FLOOR means don't count altitude) */
        public static int BuildingFloor(WorldPosition wp) {
          return NO_FLOOR;
        }
        
        public void addBBoxAreasIf(LinkedList<WorldRect> m_usageReservations)
        {					
					// Each rectangle is padded by 3.9 on both sides combined, so an extent of 5
					// gives a width of 13.9.
					foreach(BBoxData bbinfo in entity.bboxes) {
						// The box centre is in the building's frame, so it turns with the building.
						double bb_x =  wp.x + (rot * bbinfo.bounds.center).x;
						double bb_z = wp.z + (rot * bbinfo.bounds.center).z;
 						
						WorldRect bboxwr = new WorldRect(bb_x, bb_z, (bbinfo.bounds.extents.x * 2.0f) + 3.9f, (bbinfo.bounds.extents.z * 2.0f) + 3.9f, rot.eulerAngles.y * Mathf.Deg2Rad, eWorldRectUseFlags.WorldRectUseFlag_Empty);
						bboxwr.procBits = eWorldRectProcessingBits.eWorldRectProcessingBits_MarkUsed;  // limits how the rectangle's treated in certain situations
						ScenarioBlock blkf = Scenario.Singleton.findScenarioBlock(new WorldPosition(bb_x, 0, bb_z));
																																																											
						bboxwr.markUseGrid();
					}
        }  // addBBoxAreasIf
    }  // Building
