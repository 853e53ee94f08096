/*
 * Describes items exchanged with the server as a type tag plus one integer slot and one string
 * slot, and classifies item types with extension methods. Each factory sets Type and fills one
 * slot through a named property. Count and Minute share IntArg, and SenderName and Desc share
 * StringArg, so Type alone decides which name applies. ServerItemTypeUtil says whether a type
 * stacks into an existing entry, changes only on the server, or lasts a number of minutes, and
 * StringName maps a type to its enum name. Dump turns an item into one readable line.
 */
using MT.Common;
using System;

namespace MT.Common
{
    /// <summary>
    /// 아이템 타입별 로직 분별을 위한 확장 메서드
    /// </summary>
    public static class ServerItemTypeUtil
    {
        /// <summary>
        /// Enum names cached on the first StringName call and reused afterwards; null until then.
        /// </summary>
        static string[] stringNames;

        /// <summary>
        /// 유저 데이터에 저장될 때 기존 아이템에 인수를 수량만큼 더해서 저장 가능한지의 여부
        /// true가 아니면 각 요소별로 저장
        /// </summary>
        public static bool IsStackable(this ServerItemType t)
        {
            // Types listed here return true and are added onto an existing entry. Every other type
            // returns false and is stored as separate entries, including Heart, Costume and the
            // four Infinite types.
            switch (t)
            {
                case ServerItemType.Coin:
                case ServerItemType.BoosterRocketAndButterfly:
                case ServerItemType.BoosterBomb:
                case ServerItemType.BoosterCube:
                case ServerItemType.Eraser:
                case ServerItemType.NoMeaningYet:
                case ServerItemType.EventTicket:
                case ServerItemType.Star:
                case ServerItemType.CashCoin:
                case ServerItemType.FreeCoin:
                case ServerItemType.None:
                case ServerItemType.Scissors:
                case ServerItemType.Hammer:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 클라이언트에서 관리하지 않고 서버에서만 증감이 발생하는 타입들
        /// </summary>
        public static bool IsServerOnlyType(this ServerItemType t)
        {
            switch (t)
            {
                // Only the two coin kinds are server-only; plain Coin is not in this list.
                case ServerItemType.CashCoin:
                case ServerItemType.FreeCoin:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the numeric value as an index into Enum.GetNames, which lists names in value order.
        /// This gives the right name only when the enum values run 0, 1, 2 and so on without gaps
        /// or duplicates. A value past the end of the array throws IndexOutOfRangeException.
        /// </summary>
        public static string StringName(this ServerItemType t)
        {
            if (stringNames == null)
            {
                stringNames = System.Enum.GetNames(typeof(ServerItemType));
            }
            return stringNames[(int)t];
        }

        /// <summary>
        /// True for the four types whose factories store a duration in Minute; all other types are
        /// counted, not timed.
        /// </summary>
        public static bool IsTimeLimited(this ServerItemType t)
        {
            switch (t)
            {
                case ServerItemType.InfiniteBoosterRocketAndButterfly:
                case ServerItemType.InfiniteBoosterBomb:
                case ServerItemType.InfiniteBoosterCube:
                case ServerItemType.InfiniteHeart:
                    return true;
                default:
                    return false;
            }
        }
    } // Util

    /// <summary>
    /// One item entry. Type decides whether IntArg is read as Count or Minute and whether StringArg
    /// is read as SenderName or Desc.
    /// </summary>
    public class ServerItem
    {
        public ServerItemType Type;
        /// <summary>
        /// Count, Minute 등의 인 수등을 정수형으로 다루고 싶은 타입에서 참조
        /// </summary>
        public int IntArg;
        /// <summary>
        /// Sender, Desc 등의 인 수 등을 문자열로 다루고 싶은 타입에서 참조
        /// </summary>
        public string StringArg;

        /// <summary>
        /// Each coin-like factory goes through NewStackable, so the amount ends up in IntArg.
        /// </summary>
        static public ServerItem NewCoin(int amount)
        {
            return NewStackable(ServerItemType.Coin, amount);
        }

        static public ServerItem NewCashCoin(int amount)
        {
            return NewStackable(ServerItemType.CashCoin, amount);
        }

        static public ServerItem NewFreeCoin(int amount)
        {
            return NewStackable(ServerItemType.FreeCoin, amount);
        }

        static public ServerItem NewStar(int amount)
        {
            return NewStackable(ServerItemType.Star, amount);
        }

        static public ServerItem NewEventTicket(int amount)
        {
            return NewStackable(ServerItemType.EventTicket, amount);
        }

        /// <summary>
        /// Does not check IsStackable, so any type can be built here; the count is stored in IntArg
        /// through Count.
        /// </summary>
        static public ServerItem NewStackable(ServerItemType type, int count)
        {
            return new ServerItem
            {
                Type = type,
                Count = count
            };
        }

        /// <summary>
        /// Alias of IntArg. Writing Count also changes Minute, since both use the same field.
        /// </summary>
        public int Count
        {
            get
            {
                return this.IntArg;
            }
            set
            {
                this.IntArg = value;
            }
        }

        static public ServerItem NewInfiniteHeart(int minutes)
        {
            return new ServerItem { Type = ServerItemType.InfiniteHeart, Minute = minutes };
        }

        public int Minute
        {
            get
            {
                return this.IntArg;
            }
            set
            {
                this.IntArg = value;
            }
        }

        /// <summary>
        /// The costume key goes into StringArg through Desc, and IntArg stays 0.
        /// </summary>
        static public ServerItem NewCostume(string costumeKey)
        {
            return new ServerItem
            {
                Type = ServerItemType.Costume,
                Desc = costumeKey
            };
        }

        /// <summary>
        /// Time-limited boosters keep their duration in Minute, that is in IntArg, and leave
        /// StringArg null.
        /// </summary>
        static public ServerItem NewInfiniteBoosterRocketAndButterfly(int minutes)
        {
            return new ServerItem { Type = ServerItemType.InfiniteBoosterRocketAndButterfly, Minute = minutes };
        }

        static public ServerItem NewInfiniteBoosterBomb(int minutes)
        {
            return new ServerItem { Type = ServerItemType.InfiniteBoosterBomb, Minute = minutes };
        }

        static public ServerItem NewInfiniteBoosterCube(int minutes)
        {
            return new ServerItem { Type = ServerItemType.InfiniteBoosterCube, Minute = minutes };
        }

        /// <summary>
        /// Same storage as Desc; setting either one replaces the other.
        /// </summary>
        public string SenderName
        {
            get
            {
                return this.StringArg;
            }
            set
            {
                this.StringArg = value;
            }
        }

        public string Desc
        {
            get
            {
                return this.StringArg;
            }
            set
            {
                this.StringArg = value;
            }
        }
        
        /// <summary>
        /// Copies all three fields into a new object; StringArg refers to the same string instance.
        /// </summary>
        public ServerItem Clone()
        {
            return new ServerItem
            {
                Type = this.Type,
                IntArg = this.IntArg,
                StringArg = this.StringArg
            };
        }

        /// <summary>
        /// Builds a one-line description chosen by type. For example NewCoin(5) gives "5 Coin",
        /// NewCashCoin(5) gives "5 Coin(Cash)" and NewInfiniteHeart(30) gives "InfiniteHeart 30
        /// Minutes".
        /// </summary>
        public string Dump()
        {
            // Kept for any type not matched below, such as None.
            string ret = "UnknownType";
            switch (this.Type)
            {
                case ServerItemType.Coin:
                case ServerItemType.BoosterRocketAndButterfly:
                case ServerItemType.BoosterBomb:
                case ServerItemType.BoosterCube:
                case ServerItemType.Eraser:
                case ServerItemType.EventTicket:
                case ServerItemType.Star:
                case ServerItemType.Scissors:
                case ServerItemType.Hammer:
                    ret = string.Format("{0} {1}", this.Count, this.Type);
                    break;
                case ServerItemType.Costume:
                    ret = string.Format("Costume {0}", this.Desc);
                    break;
                case ServerItemType.InfiniteHeart:
                    ret = string.Format("InfiniteHeart {0} Minutes", this.Minute);
                    break;
                case ServerItemType.Heart:
                case ServerItemType.NoMeaningYet:
                    // Heart and NoMeaningYet print only the type name and ignore both argument
                    // slots.
                    ret = this.Type.ToString();
                    break;
                case ServerItemType.CashCoin:
                    ret = string.Format("{0} Coin(Cash)", this.Count);
                    break;
                case ServerItemType.FreeCoin:
                    ret = string.Format("{0} Coin(Free)", this.Count);
                    break;
                case ServerItemType.InfiniteBoosterRocketAndButterfly:
                    ret = string.Format("InfiniteBoosterRocketAndButterfly {0} Minutes", this.Minute);
                    break;
                case ServerItemType.InfiniteBoosterBomb:
                    ret = string.Format("InfiniteBoosterBomb {0} Minutes", this.Minute);
                    break;
                case ServerItemType.InfiniteBoosterCube:
                    ret = string.Format("InfiniteBoosterCube {0} Minutes", this.Minute);
                    break;
            }
            return ret;
        }

    } // ServerItem
} // namespace
