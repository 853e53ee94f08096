/*
 * Base for a domain that owns a group of entities found by reflection: fields and properties
 * marked [DomainSetup] whose type derives from EntityBase. Subclasses bracket their own setup with
 * BeginInitialize/EndInitialize, or with BeginSetup/EndSetup, which first cleans up any earlier
 * state. Begin* collects the marked members, picks the pulser entity and registers with
 * GameSystem.TypeCatalog. Cleanup runs OnCleanup, cleans every member entity, then unregisters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo {
    /// <summary>
    /// 큰 기능유닛 (복수로 실행될 수 없음) 
    /// Overall class를 적당한 기능범위로 묶음
    /// * Domain 간 상호의존성이 높지 않을 것이 보장되어야 유지보수에 효과가 높음
    /// </summary>
    public abstract class Domain {
        /// <summary>
        /// Cached reflection data for one marked member; Get reads the member's current value from
        /// the domain, so it sees later assignments.
        /// </summary>
        class Member {
            public MemberInfo Info;
            public DomainSetupAttribute Attribute;
            public Type Type;
            public bool IsPulser;

            public object Get(object target) {
                return Info.GetValue(target);
            }
        }

        /// <summary>
        /// Public and non-public instance members are scanned; static members are not.
        /// </summary>
        const BindingFlags FLAGS = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty;


        public bool IsInitialized { get; protected set; }
        public EntityBase Pulser { get; protected set; }

        List<Member> members = new List<Member>();

        protected Domain() {
        }

        public void Cleanup() {
            if (!IsInitialized)
                return;

            // OnCleanup runs before the member entities are cleaned, so the subclass still sees
            // them live.
            OnCleanup();
            CleanupDomainEntity();
            GameSystem.TypeCatalog.Unregister(this);
            IsInitialized = false;
        }

        protected abstract void OnCleanup();

        protected void BeginInitialize() {
            ParseMembers();
            SetPulser();
            GameSystem.TypeCatalog.Register(this);
        }

        protected void EndInitialize() {
            IsInitialized = true;
        }

        protected void RevokeInitialize() {
            OnCleanup();
        }

        protected void BeginSetup() {
            Cleanup();
            ParseMembers();
            SetPulser();
            GameSystem.TypeCatalog.Register(this);
        }

        protected void EndSetup() {
            IsInitialized = true;
        }

        protected void RevokeSetup() {
            OnCleanup();
        }

        void ParseMembers() {
            // The scan runs once per instance; later BeginSetup calls reuse the cached list.
            if (members.Count > 0)
                return;

            Type type = GetType();
            var fields = type.GetMembers(FLAGS);
            foreach (var f in fields) {
                Type entityType = f.GetFieldOrPropertyType();
                if (entityType == null)
                    continue;

                DomainSetupAttribute ca = f.GetAttribute<DomainSetupAttribute>();
                if (ca == null)
                    continue;

                // IsSubclassOf excludes EntityBase itself, so a member declared exactly as
                // EntityBase is rejected with an error and must be declared as a derived type.
                if (!entityType.IsSubclassOf(typeof(EntityBase))) {
                    UnityEngine.Debug.LogError("Domain.ParseMembers(): [DomainSetup] should be used to Entity: " + f.DumpString());
                    continue;
                }

                var m = new Member();
                m.Info = f;
                m.Attribute = ca;
                m.Type = entityType;
                m.IsPulser = f.HasAttribute<PulserAttribute>();
                members.Add(m);
            }
        }

        void CleanupDomainEntity() {
            for (int i = 0; i < members.Count; ++i) {
                // Each member is guarded separately, so an exception from one Cleanup is logged
                // and the remaining entities are still cleaned.
                try {
                    var m = members[i];
                    // Members whose value is null or not an entity are skipped.
                    var entity = m.Get(this) as EntityBase;
                    if (entity != null)
                        entity.Cleanup();
                } catch (Exception ex) {
                    UnityEngine.Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// The member's value is read now, so the pulser entity must already be assigned when
        /// Begin* runs. The first [Pulser] member in reflection order wins; with none, Pulser keeps
        /// its previous value.
        /// </summary>
        void SetPulser() {
            for (int i = 0; i < members.Count; ++i) {
                Member m = members[i];
                if (!m.IsPulser)
                    continue;

                Pulser = m.Get(this) as EntityBase;
                break;
            }
        }
    }
}
