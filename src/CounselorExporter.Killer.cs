/*
 * Builds a killer's exported record from its blueprint. It loads the generated class and its class
 * default object. It then collects the body skeletal mesh, the mask and hair sub-meshes, and the
 * weapon static mesh as attached parts. Next it reads gameplay scalars, names, menu text, curves,
 * cameras and camera shakes, each with a fallback default. Ragdoll, bones, sockets and animations
 * are added after that. Shake entries still null are filled from shakeClasses, and Save runs last.
 * The local functions capture info, cls and socketName, so IsHandSocket matches correctly only
 * once socketName has been assigned.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse_Conversion.Exporters;

using Newtonsoft.Json.Linq;

partial class CounselorExporter
{
	public void ExportKiller(string blueprint, IEnumerable<string> animations, ICollection<string> keepRoot
	)
	{
		// The class path is the package path plus the last segment with "_C" appended, e.g.
		// "X/Y/Jason" becomes "X/Y/Jason.Jason_C".
		var cls = provider.LoadPackageObject<UBlueprintGeneratedClass>(
			$"{blueprint}.{blueprint.Split('/')[^1]}_C"
		);
		// The class default object holds the default property values that most of the reads below
		// rely on; the ! assumes it loads.
		var cdo = cls.ClassDefaultObject.Load()!;
		var info = new Info { Name = blueprint.Split('/')[^1] };

		// Mesh from the Mesh component
		var mesh_component = Component(cdo, "Mesh")!;
		var mesh = Inherited<FPackageIndex>(mesh_component, "SkeletalMesh").Load<USkeletalMesh>()!;
		// queue is called before MeshFile records the body's file name.
		queue(mesh);
		info.Body = MeshFile(mesh);
		info.MeshTransform = Xf(
			Inherited<FVector>(mesh_component, "RelativeLocation"),
			Inherited<FRotator>(mesh_component, "RelativeRotation")
		);

		// Capsule size, then the mask component
		var capsule = Component(cdo, "CapsuleComponent")!;
		// The 88 and 34 fallbacks apply when the capsule property resolves to null.
		info.CapsuleHalfHeight = Inherited<float?>(capsule, "CapsuleHalfHeight") ?? 88f;
		info.CapsuleRadius = Inherited<float?>(capsule, "CapsuleRadius") ?? 34f;
		// The mask becomes a part attached at the component's own AttachSocketName, with its
		// material overrides.
		SubMesh("Mask", Component(cdo, "JasonSkeletalMask"));

		// Hair mesh variable sitting in the same package
		var hair = provider.LoadPackage(blueprint).GetExports().FirstOrDefault(e => e.Name == "Jason_Hair_GEN_VARIABLE");
		// The hair is looked up by export name inside the blueprint's package; when no export
		// matches, no hair part is added.
		if (hair != null)
		{
			SubMesh("Hair", hair);
		}

		var weapon_class_path = cdo.GetOrDefault("WeaponClass", new FSoftObjectPath()).AssetPathName.Text;
		var weapon_cls = provider.LoadPackageObject<UBlueprintGeneratedClass>(weapon_class_path);
		var weapon_cdo = weapon_cls.ClassDefaultObject.Load()!;
		// socketName is captured by IsHandSocket below, so it must be set before the socket search
		// runs.
		var socketName = weapon_cdo.GetOrDefault("HandAttachSocket", new FName()).Text;
		var skeleton = mesh.Skeleton.Load<USkeleton>()!;
		// Mesh sockets are searched before skeleton sockets, so a mesh socket with the same name
		// wins; if none matches, an exception naming the socket and mesh is thrown.
		var socket = (
			mesh
				.GetOrDefault("Sockets", Array.Empty<FPackageIndex>())!
				.Concat(skeleton.GetOrDefault("Sockets", Array.Empty<FPackageIndex>())!)
				.Select(s => s.Load())
				.FirstOrDefault(IsHandSocket)
		) ?? throw new Exception($"no socket {socketName} on {mesh.Name}");
		// The WeaponSocket part carries the socket's bone and offset; the weapon part below
		// attaches to it by part name, so the two transforms chain.
		info.Parts.Add(new Part
		{
			Name = "WeaponSocket",
			Attach = socket.GetOrDefault("BoneName", new FName()).Text,
			Transform = Xf(
				socket.GetOrDefault("RelativeLocation", default(FVector)),
				socket.GetOrDefault("RelativeRotation", default(FRotator))
			),
		});

		var item_component = Component(weapon_cdo, "ItemMesh3P")!;
		var weapon = Inherited<FPackageIndex>(item_component, "StaticMesh").Load<UStaticMesh>()!;
		queue(weapon);
		info.Parts.Add(new Part
		{
			Name = "Weapon",
			File = new StaticMeshExporter(weapon).SavePath + ".glb",
			Attach = "WeaponSocket",
			Transform = Xf(
				Inherited<FVector>(item_component, "RelativeLocation"),
				Inherited<FRotator>(item_component, "RelativeRotation")
			),
		});

		// Scalars we care about, with fallback defaults
		var scalars = new SortedDictionary<string, float>();
		foreach (var (n, d) in new[]
		{
			("AttackDelay", 1f),
			("MaxGrabDistance", 200f),
			("MinGrabDistance", 100f),
			("MinGrabAngle", 45f),
			("MaxAttackInteractCounselorDistance", 200f),
			("MaxAttackInteractAngle", 45f),
			("DamageCharacterModifier", 1f),
			("DamageWorldModifier", 1f)
		})
		{
			// A null result means the property was not found, so the listed default d is stored
			// instead.
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		// The integer property is stored as a float like the other values.
		scalars["CombatDismemberChance"] = ClassValue<int?>(cls, "CombatDismemberChance") ?? 0;
		foreach (var (n, d) in new[]
	 {
		 ("MaxHealth", 100f),
		 ("MinimumHealth", 1f),
		 ("MaskPopOffThreshold", 30f),
		 ("BlockedHitDamageModifier", 1f),
		 ("StunDamageModifier", 0.2f)
	 })
		{
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		var move = Component(cdo, "CharacterMovement")!;
		foreach (var (n, d) in new[]
		{
			("MaxWalkSpeed", 104f),
			("MaxRunSpeed", 280f),
			("MaxSprintSpeed", 450f),
			("MaxCombatSpeed", 104f),
			("MaxAcceleration", 2048f),
			("MaxSlowRunSpeed", 200f)
		})
		{
			// Movement values come from the CharacterMovement component rather than the class.
			scalars[n] = Inherited<float?>(move, n) ?? d;
		}
		foreach (var (n, d) in new[]
		{
			("UnderwaterSpeed", 400f),
			("UnderwaterFullSpeedDepth", 275f),
			("UnderwaterKillDepth", 290f)
		})
		{
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		// Only the yaw of RotationRate is kept, with 360 used when it is absent.
		scalars["RotationRateYaw"] = Inherited<FRotator?>(move, "RotationRate")?.Yaw ?? 360f;
		// CanRun is 1 only when AnimClass exists, loads as a UStruct and its bCanRun is true; any
		// missing step gives 0.
		scalars["CanRun"] = (Inherited<FPackageIndex>(mesh_component, "AnimClass")?.Load<UStruct>() is { } anim_class ? ClassValue<bool?>(anim_class, "bCanRun") : null) == true ? 1f : 0f;

		// Damage of the killer's own weapon
		var weaponStats = ClassValue<FStructFallback>(weapon_cls, "WeaponStats");
		// WeaponDamage falls back to 0 when the weapon class has no WeaponStats.
		scalars["WeaponDamage"] = weaponStats?.GetOrDefault("Damage", 0f) ?? 0f;
		foreach (var (n, d) in new[]
		{
			("MinBlipRadius", 1000f),
			("NoiseLevelThreshold", 2f),
			("NoiseDistanceThreshold", 50000f),
			("MinBlipFrequencyTime", 0.5f),
			("MaxBlipFrequencyTime", 2f),
			("SenseDuration", 0f),
			("RagedSenseDistanceModifier", 1f),
			("RageUnlockTime", 900f)
		})
		{
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		foreach (var (n, d) in new[]
		{
			("ShiftSpeed", 0f),
			("ShiftTime", 0f),
			("StalkActiveTime", 20f),
			("IdleStalkModifier", 0.1f),
			("TeleportScreenTime", 1f),
			("MaxTeleportViewDistance", 2000f)
		})
		{
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		foreach (var (n, d) in new[]
		{
			("NumKnives", 0f),
			("InitialTrapCount", 5f),
			("TrapPlacementDistance", 75f),
			("ThrowingKnifeCooldown", 3.5f)
		})
		{
			// These properties may be stored as int or float; either is converted, and anything
			// else, including null, takes the default. For example, an int 3 becomes 3f.
			scalars[n] = ClassValue<object>(cls, n) switch { int i => i, float f => f, _ => d };
		}
		scalars["ThrowStrength"] = ClassValue<float?>(cls, "ThrowStrength") ?? 1000f;
		var knife_class = ClassValue<FPackageIndex>(cls, "ThrowingKnifeClass")?.Load<UStruct>();
		if (knife_class != null)
		{
			// The key is written only when a knife class exists, so it is absent for killers
			// without one.
			scalars["ThrowingKnifeDamage"] = ClassValue<FStructFallback>(knife_class, "WeaponStats")?.GetOrDefault("Damage", 0f) ?? 0f;
		}
		foreach (var (n, d) in new[]
		{
			("NearCounselorMusicDistance", 4000f),
			("NearCounselorMusicMaxVolumeDistance", 300f)
		})
		{
			scalars[n] = ClassValue<float?>(cls, n) ?? d;
		}
		info.Sounds = new SortedDictionary<string, string>();
		if (ClassValue<FPackageIndex>(cls, "NearCounselorMusic")?.Load<UObject>() is { } music)
		{
			// The sound is recorded as its export type followed by its name in single quotes, not
			// as a file.
			info.Sounds["NearCounselorMusic"] = $"{music.ExportType}'{music.Name}'";
		}
		if (ClassValue<FPackageIndex>(cls, "SoundBlipClass")?.Load<UStruct>() is { } blip_class)
		{
			scalars["SoundBlipLifeSpan"] = ClassValue<float?>(blip_class, "InitialLifeSpan") ?? 0f;
		}
		// Indices 0 to 3 are probed; a key such as AbilityUnlockTime2 is written only when that
		// element has a value.
		for (var i = 0; i < 4; i++)
		{
			if (ClassArrayValue(cls, "AbilityUnlockTime", i) is { } unlock)
			{
				scalars[$"AbilityUnlockTime{i}"] = unlock;
			}

			if (ClassArrayValue(cls, "AbilityRechargeTime", i) is { } recharge)
			{
				scalars[$"AbilityRechargeTime{i}"] = recharge;
			}
		}
		scalars["GrabModifier"] = ClassValue<float?>(cls, "GrabModifier") ?? 1f;

		// Mask pickup and grab kill classes
		info.Names ??= new SortedDictionary<string, string>();
		if (ClassValue<FPackageIndex>(cls, "KillerMaskPickupClass") is { } mask_pickup)
		{
			// Only the referenced object's name is stored; the pickup class is not loaded.
			if (mask_pickup.Name is { } mask_pickup_name)
			{
				info.Names["KillerMaskPickupClass"] = mask_pickup_name;
			}
		}
		for (var i = 0; i < 4; i++)
		{
			// All four slots are always written, with an empty string for missing entries, so the
			// key set stays fixed.
			info.Names[$"GrabKillClass{i}"] = ClassArrayObject(cls, "GrabKillClasses", i) ?? "";
		}

		// Default grab kill of the weapon
		if (weapon_cdo.GetOrDefault<FPackageIndex?>("DefaultGrabKill", null) is { } default_grab_kill)
		{
			if (default_grab_kill.Name is { } default_grab_kill_name)
			{
				info.Names["DefaultGrabKill"] = default_grab_kill_name;
			}
		}

		// Identity block for the menu
		info.Menu = new JObject
		{
			["CharacterName"] = ClassText(cls, "CharacterName"),
			["CharacterTropeName"] = ClassText(cls, "CharacterTropeName"),
			["WeaponName"] = ClassText(weapon_cls, "FriendlyName"),
			["WeaponClass"] = weapon_cls.Name,
			["AllowedWeapons"] = new JArray(
				(ClassValue<FSoftObjectPath[]>(cls, "AllowedWeaponClasses") ?? Array.Empty<FSoftObjectPath>())
				.Select(w => w.AssetPathName.Text.Split('.')[^1])
				.Where(w => w.Length > 0 && w != "None")
			),
			["Strengths"] = Strings("KillerStrengths"),
			["Weaknesses"] = Strings("KillerWeaknesses"),
		};

		info.Values = scalars;
		info.Curves = new SortedDictionary<string, List<CurveKey>>();
		foreach (var curve in new[]
		{
			"SenseFearRadiusCurve",
			"SenseFearHidingRadiusCurve",
			"RageSenseDistanceCurve",
			"TeleportJitterCurve"
		})
		{
			// A curve is added only when CurveValue returns keys for it.
			if (CurveValue(cls, curve) is { } keys)
			{
				info.Curves[curve] = keys;
			}
		}

		info.Cameras = DynamicCameras(cls);
		info.CameraShakes = [];
		foreach (var shake in new[]
		{
			"SummerCamp/Content/Cameras/CameraShakes/ED_Shake",
			"SummerCamp/Content/Cameras/CameraShakes/CineCamShakeMedium",
			"SummerCamp/Content/Cameras/CameraShakes/CineCamShakeHard",
			"SummerCamp/Content/Cameras/CameraShakes/ImpactShake"
		})
		{
			if (provider.LoadPackageObject<UBlueprintGeneratedClass>($"{shake}.{shake.Split('/')[^1]}_C").ClassDefaultObject.Load() is { } shake_cdo)
			{
				// Serializing the default object to JSON and taking its Properties yields the
				// shake settings, or an empty object when that node is absent.
				info.CameraShakes[shake.Split('/')[^1]] = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(shake_cdo))["Properties"] ?? new JObject();
			}
		}
		AddRagdoll(info, mesh);
		AddBones(info, mesh, skeleton);
		AddSockets(info, mesh, skeleton);
		// Animations are written under "anims/jason", and keepRoot is passed through.
		WriteAnimations(info, skeleton, animations, "anims/jason", keepRoot);

		// Add missing camera shake properties
		foreach (var (shake, path) in shakeClasses)
		{
			// Only entries whose value is still null are filled; entries already set above keep
			// their values.
			if (info.CameraShakes[shake] == null && provider.TryLoadPackageObject<UBlueprintGeneratedClass>(path, out var camera_shake))
			{
				if (camera_shake.ClassDefaultObject.Load() is { } camera_shake_cdo)
				{
					info.CameraShakes[shake] = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(camera_shake_cdo))["Properties"] ?? new JObject();
				}
			}
		}

		Save(info, "killers");

		// A skeletal mesh component's mesh as a part, attached at the component's socket.
		void SubMesh(string name, UObject component)
		{
			// Each sub-mesh is handed to queue before its file name is recorded.
			var part = Inherited<FPackageIndex>(component, "SkeletalMesh").Load<USkeletalMesh>()!;
			queue(part);
			info.Parts.Add(new Part
			{
				Name = name,
				File = MeshFile(part),
				Attach = Inherited<FName?>(component, "AttachSocketName")?.Text ?? "",
				Transform = Xf(Inherited<FVector>(component, "RelativeLocation"), Inherited<FRotator>(component, "RelativeRotation")),
				MaterialMap = Overrides(component, part),
			});
		}

		// Compares each candidate's SocketName text with the weapon's hand socket name.
		bool IsHandSocket(UObject? socket) => socket?.GetOrDefault("SocketName", new FName()).Text == socketName;

		// The names in the class-default array property.
		JArray Strings(string prop) => new((ClassValue<FName[]>(cls, prop) ?? []).Select(n => n.Text));
	}

	/// <summary>
	/// Maps a mesh's slot material names to the component's override material names, pairing them
	/// by index; it returns null when no override differs from its slot.
	/// </summary>
	private Dictionary<string, string>? Overrides(UObject comp, USkeletalMesh mesh)
	{
		var overrides = new Dictionary<string, string>();
		var mats = Inherited<FPackageIndex[]>(comp, "OverrideMaterials") ?? Array.Empty<FPackageIndex>();
		// The loop stops at the shorter of the override list and the mesh's material list.
		for (var i = 0; i < mats.Length && i < mesh.SkeletalMaterials.Length; i++)
		{
			// Overrides that do not load as a material interface are skipped.
			if (mats[i].Load<UMaterialInterface>() is not { } over)
			{
				continue;
			}

			// The override is handed to queue even when its name matches the slot's, so the skip
			// below does not affect what is queued.
			queue(over);
			// Pairs with identical names are left out; a later slot with a repeated name
			// overwrites the earlier entry.
			if (mesh.SkeletalMaterials[i].MaterialInterface?.Load() is UMaterialInterface slot && slot.Name != over.Name)
			{
				overrides[slot.Name] = over.Name;
			}
		}

		// Returns null rather than an empty dictionary when nothing differs.
		return overrides.Count > 0 ? overrides : null;
	}
}
