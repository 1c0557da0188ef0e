/*
 * Gives entities a list of boxes that follow their position and moves them each update by sweeping
 * along the velocity, then resolves overlap with stage bounds, stage blocks, the volleyball net
 * and items by pushing the stage collision box out. UpdateEntity runs the state update, collision,
 * animation and transform sync in that order. Subclasses supply the stage collision box (null
 * here), the per-step hit test CheckSweep and the wall reaction HitWall. Each resolver rebuilds
 * last frame's bounds from prePosition at the current size and uses where they lay to choose which
 * face was crossed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollidableEntity:AnimatableEntity {
	/// <summary>
	/// Created only in Init, so AddBox or SetPosition before Init would find no list.
	/// </summary>
	protected List<Box> boxList;
	[System.NonSerialized] public floatf edgeTouchMargin;
	public CollidableEntity() {}
	public override void Init(object data) {
		base.Init(data);
		boxList = new List<Box>();
	}
	/// <summary>
	/// State is updated first so the sweep uses this frame's velocity, and animation and the Unity
	/// transform run after collision so they show the resolved position.
	/// </summary>
	public override void UpdateEntity() {
		UpdateState();
		Collision();
		UpdateAnimatableEntity();
		UpdateUnityTransform();
	}
	public virtual void Collision() {
		SweepCollision();
		// Copies the ground flag as it stands after the sweep into preOnGround.
		entityData.preOnGround = entityData.onGround;
	}
	/// <summary>
	/// Moves the entity along its velocity in steps no longer than its smallest collision size,
	/// calling CheckSweep after each step and stopping at the first hit. E.g. a travel of 2.5 with
	/// size 1 gives stepNum 2: steps 0 and 1 each advance 1 along the direction and step 2 jumps to
	/// the full 2.5 end point. With zero velocity there is a single step to the start position and
	/// one CheckSweep.
	/// </summary>
	public void SweepCollision() {
		Vector2f veloc = entityData.velocity;
		floatf moveDistance = veloc.magnitude;
		// Guards the normalisation against dividing by a zero length.
		Vector2f normalizedVec = moveDistance != 0 ? veloc/moveDistance : Vector2f.zero;
		Vector2f pos = GetPosition();
		floatf smallestCollisionSize = GetSmallestCollisionSize();
		floatf traveledDist = moveDistance*World.FDELTA_TIME;
		int stepNum = (int)floatf.FloorToInt(traveledDist/smallestCollisionSize);
		Vector2f increment = normalizedVec*smallestCollisionSize;
		for(int i = 0; i <= stepNum; i++) {
			if(i == stepNum) {
				// The last step is computed from the saved start, so it lands exactly on the end
				// point instead of adding more increments.
				SetPosition(pos+entityData.velocity*World.FDELTA_TIME);
			} else {
				SetPosition(GetPosition()+increment);
			}
			bool hit = CheckSweep();
			if(hit) break;
		}
	}
	public virtual bool CheckSweep() {
		return false;
	}
	/// <summary>
	/// Needs a subclass that returns a stage collision box. Past the right edge, e.g. stageMax.x 10
	/// with half width 0.5, the entity x is set to 9.5; the other edges work the same way.
	/// </summary>
	public void ClampWithinStage() {
		var stageCollisionBox = GetStageCollisionBox();
		var stageCbounds = stageCollisionBox.bounds;
		var prevCbounds = new Boundsf(entityData.prePosition, stageCbounds.size);
		var bMax = stageCbounds.max;
		if(bMax.x > world.stageMax.x) {
			SetPositionX(world.stageMax.x-stageCbounds.extents.x);
			if(entityType == EntityType.PLAYER) print("stage correcting on right ");
		} else if(stageCbounds.min.x < world.stageMin.x) {
			SetPositionX(world.stageMin.x+stageCbounds.extents.x);
		}
		if(stageCbounds.min.y < world.stageMin.y) {
			SetPositionY(world.stageMin.y+stageCbounds.extents.y);
		} else if(stageCbounds.max.y > world.stageMax.y) {
			SetPositionY(world.stageMax.y-stageCbounds.extents.y);
		}

		// Re-read after the edge clamp so the block tests use the moved bounds.
		stageCbounds = stageCollisionBox.bounds;
		// The push side comes from where last frame's bounds were: wholly left of the block pushes
		// left, wholly right pushes right, then above or below. Horizontal cases are tested first,
		// and the 0.02 gap leaves the box just clear of the block.
		foreach(var stageBlockBox in world.stageBlockList) {
			if(stageCbounds.Intersects(stageBlockBox)) {
				if(prevCbounds.max.x <= stageBlockBox.min.x) {
					SetPositionX(stageBlockBox.min.x-stageCbounds.extents.x-0.02m);
				} else if(prevCbounds.min.x >= stageBlockBox.max.x) {
					SetPositionX(stageBlockBox.max.x+stageCbounds.extents.x+0.02m);
				} else if(prevCbounds.min.y >= stageBlockBox.max.y) {
					SetPositionY(stageBlockBox.max.y+stageCbounds.extents.y+0.02m);
				} else if(prevCbounds.max.y <= stageBlockBox.min.y) {
					SetPositionY(stageBlockBox.min.y-stageCbounds.extents.y-0.02m);
				}
			}
		}
	}
	/// <summary>
	/// Only in volleyball mode, and only at or below the net top unless the entity is a player: red
	/// is kept left of the net and blue right, with a 0.02 gap.
	/// </summary>
	public void ClampWithinVolleyballSide(Team team) {
		if(GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			var pos = GetPosition();
			if(pos.y <= World.instance.volleybalNetBox.max.y || entityType == EntityType.PLAYER) {
				var bounds = GetStageCollisionBox().bounds;
				if(team == Team.RED && bounds.max.x >= World.instance.volleybalNetBox.min.x) {
					SetPositionX(World.instance.volleybalNetBox.min.x-bounds.extents.x-0.02m);
				} else if(team == Team.BLUE && bounds.min.x <= World.instance.volleybalNetBox.max.x) {
					SetPositionX(World.instance.volleybalNetBox.max.x+bounds.extents.x+0.02m);
				}
			}
		}
	}
	public virtual Box GetStageCollisionBox() {
		return null;
	}
	/// <summary>
	/// When last frame's bounds were clear of the item on x, horizontal pushes are tried before
	/// vertical ones, otherwise vertical first. The velocity sign picks the face, the box is
	/// snapped flush with no gap, and HitItem (if this is an item) or HitWall is called with the
	/// side. Returns true on the first push and false if none applies, including at zero velocity.
	/// </summary>
	protected bool ItemCollision(ItemEntity itemEntity) {
		var itemCbounds = itemEntity.GetStageCollisionBox().bounds;
		var collisionBBounds = GetStageCollisionBox().bounds;
		bool hit = false;
		var prevCbounds = new Boundsf(entityData.prePosition, collisionBBounds.size);
		if((prevCbounds.max.x <= itemCbounds.min.x || prevCbounds.min.x >= itemCbounds.max.x)
				 && (prevCbounds.min.y < itemCbounds.max.y || prevCbounds.max.y > itemCbounds.min.y)) {
			if(entityData.velocity.x > 0) {
				// Moving right, the right edge has passed the item's left face while the left edge
				// has not, and the boxes overlap on y.
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.min.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.max.y) {
						SetPositionX(itemCbounds.min.x-collisionBBounds.extents.x);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.RIGHT, itemEntity);
						} else {
							HitWall(Side.RIGHT);
						}
						return hit = true;
					}
				}
			} else if(entityData.velocity.x < 0) {
				if(collisionBBounds.min.x < itemCbounds.max.x && collisionBBounds.max.x > itemCbounds.max.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.max.y) {
						SetPositionX(itemCbounds.max.x+collisionBBounds.extents.x);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.LEFT, itemEntity);
						} else {
							HitWall(Side.LEFT);
						}
						return hit = true;
					}
				}
			}
			if(entityData.velocity.y < 0) {
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.max.x) {
					if(collisionBBounds.min.y < itemCbounds.max.y && collisionBBounds.max.y > itemCbounds.max.y) {
						SetPositionY(itemCbounds.max.y+collisionBBounds.extents.y);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.DOWN, itemEntity);
						} else {
							HitWall(Side.DOWN);
						}
						return hit = true;
					}
				}
			} else if(entityData.velocity.y > 0) {
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.max.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.min.y) {
						SetPositionY(itemCbounds.min.y-collisionBBounds.extents.y);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.UP, itemEntity);
						} else {
							HitWall(Side.UP);
						}
						return hit = true;
					}
				}
			}
		} else {
			if(entityData.velocity.y < 0) {
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.max.x) {
					if(collisionBBounds.min.y < itemCbounds.max.y && collisionBBounds.max.y > itemCbounds.max.y) {
						SetPositionY(itemCbounds.max.y+collisionBBounds.extents.y);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.DOWN, itemEntity);
						} else {
							HitWall(Side.DOWN);
						}
						return hit = true;
					}
				}
			} else if(entityData.velocity.y > 0) {
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.max.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.min.y) {
						SetPositionY(itemCbounds.min.y-collisionBBounds.extents.y);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.UP, itemEntity);
						} else {
							HitWall(Side.UP);
						}
						return hit = true;
					}
				}
			}
			if(entityData.velocity.x > 0) {
				if(collisionBBounds.max.x > itemCbounds.min.x && collisionBBounds.min.x < itemCbounds.min.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.max.y) {
						SetPositionX(itemCbounds.min.x-collisionBBounds.extents.x);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.RIGHT, itemEntity);
						} else {
							HitWall(Side.RIGHT);
						}
						return hit = true;
					}
				}
			}
			else if(entityData.velocity.x < 0) {
				if(collisionBBounds.min.x < itemCbounds.max.x && collisionBBounds.max.x > itemCbounds.max.x) {
					if(collisionBBounds.max.y > itemCbounds.min.y && collisionBBounds.min.y < itemCbounds.max.y) {
						SetPositionX(itemCbounds.max.x+collisionBBounds.extents.x);
						if(entityType == EntityType.ITEM) {
							((ItemEntity)this).HitItem(Side.LEFT, itemEntity);
						} else {
							HitWall(Side.LEFT);
						}
						return hit = true;
					}
				}
			}
		}
		return hit;
	}
	/// <summary>
	/// Works like ItemCollision, but the horizontal side is picked from whether prePosition lies
	/// left or right of the block center rather than from velocity. It returns the side pushed
	/// against, or NONE.
	/// </summary>
	protected Side StageBlocksCollision(Boundsf block) {
		var collisionBBounds = GetStageCollisionBox().bounds;
		var prevCbounds = new Boundsf(entityData.prePosition, collisionBBounds.size);
		if((prevCbounds.max.x <= block.min.x || prevCbounds.min.x >= block.max.x)
				 && (prevCbounds.min.y < block.max.y || prevCbounds.max.y > block.min.y)) {
			if(entityData.prePosition.x < block.center.x) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.min.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.max.y) {
						SetPositionX(block.min.x-collisionBBounds.extents.x);
						HitWall(Side.RIGHT); return Side.RIGHT;
					}
				}
			} else if(entityData.prePosition.x > block.center.x) {
				if(collisionBBounds.min.x < block.max.x && collisionBBounds.max.x > block.max.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.max.y) {
						SetPositionX(block.max.x+collisionBBounds.extents.x);
						HitWall(Side.LEFT); return Side.LEFT;
					}
				}
			}
			if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.max.y) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.max.x) {
					if(collisionBBounds.min.y < block.max.y && collisionBBounds.max.y > block.max.y) {
						SetPositionY(block.max.y+collisionBBounds.extents.y);
						HitWall(Side.DOWN); return Side.DOWN;
					}
				}
			}
			if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.min.y) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.max.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.min.y) {
						SetPositionY(block.min.y-collisionBBounds.extents.y);
						HitWall(Side.UP); return Side.UP;
					}
				}
			}
		} else {
			// Here vertical faces are tried before horizontal ones.
			if(collisionBBounds.min.y < block.max.y && collisionBBounds.max.y > block.max.y) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.max.x) {
					if(collisionBBounds.min.y < block.max.y && collisionBBounds.max.y > block.max.y) {
						SetPositionY(block.max.y+collisionBBounds.extents.y);
						HitWall(Side.DOWN); return Side.DOWN;
					}
				}
			} else if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.min.y) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.max.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.min.y) {
						SetPositionY(block.min.y-collisionBBounds.extents.y);
						HitWall(Side.UP); return Side.UP;
					}
				}
			}
			if(entityData.prePosition.x < block.center.x) {
				if(collisionBBounds.max.x > block.min.x && collisionBBounds.min.x < block.min.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.max.y) {
						SetPositionX(block.min.x-collisionBBounds.extents.x);
						HitWall(Side.RIGHT); return Side.RIGHT;
					}
				}
			} else if(entityData.prePosition.x > block.center.x) {
				if(collisionBBounds.min.x < block.max.x && collisionBBounds.max.x > block.max.x) {
					if(collisionBBounds.max.y > block.min.y && collisionBBounds.min.y < block.max.y) {
						SetPositionX(block.max.x+collisionBBounds.extents.x);
						HitWall(Side.LEFT); return Side.LEFT;
					}
				}
			}
		}
		return Side.NONE;
	}
	/// <summary>
	/// Without a stage box the step is 16 pixels; otherwise it is the box's smaller side, e.g. 0.6
	/// for a 0.6 by 1.48 box.
	/// </summary>
	public virtual floatf GetSmallestCollisionSize() {
		var box = GetStageCollisionBox();
		if(box == null) {
			return 16*World.FPIXEL_SIZE;
		} else {
			return floatf.Min(box.bounds.size.x, box.bounds.size.y);
		}
	}
	public virtual void HitWall(Side side) {
	}
	public virtual Box AddBox(Box box) {
		boxList.Add(box);
		return box;
	}
	/// <summary>
	/// Boxes marked parentless keep their world bounds, and the rest are placed with no heading, so
	/// their x offset is not mirrored here.
	/// </summary>
	public override void SetPosition(Vector2f pos) {
		entityData.SetPositionData(pos);
		SetChildBoundsPosition(pos);
	}
	public virtual void SetChildBoundsPosition(Vector2f pos) {
		for(int i = 0; i < boxList.Count; i++) {
			if(!boxList[i].parentless) {
				boxList[i].SetPosition(pos);
			}
		}
	}
	/// <summary>
	/// Empties the list, so no box follows the entity until new ones are added.
	/// </summary>
	public void ClearCollision() {
		boxList.Clear();
	}
	/// <summary>
	/// Reapplies the stored position so the boxes match the restored data.
	/// </summary>
	public override void LoadedState() {
		base.LoadedState();
		SetPosition(entityData.GetPositionData());
	}
}
