/*
 * Reads users and role memberships from whichever database system the static
 * ConnectionSQLModel.DBSystem setting names. Each public method checks that setting and forwards
 * to an MSSQL or MySQL helper; if it names neither, the lookups return null and the role check
 * returns false. Every helper opens its own short-lived entity context and queries users or
 * user-role rows. User rows are mapped to AspNetUser through AutoMapper's static Mapper, so
 * mappings must be configured before use. A user missing from the by-name or by-id lookups raises
 * a generic Exception rather than returning null.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.Identity;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Returns null only when DBSystem matches neither system; an unknown name throws from the
        /// helper, and the bare throw in the catch rethrows it with its stack trace intact.
        /// </summary>
        public AspNetUser GetUserByName(string name)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return GetUserByNameMSSQL(name);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return GetUserByNameMySQL(name);
                }
                return null;
            }
            catch (Exception)
            {

                throw;
            }
        }
      
        /// <summary>
        /// Same dispatch as GetUserByName but matches on the Id column; an unknown Id throws rather
        /// than returning null.
        /// </summary>
        public AspNetUser GetUserById(string userId)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return GetUserByIdMSSQL(userId);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return GetUserByIdMySQL(userId);
                }
                return null;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Returns role names for the user; a user with no roles, or an Id that matches nothing,
        /// gives an empty list, because ToList never yields null.
        /// </summary>
        public IList<string> GetRolesOfUser(string userId)
        {
            try 
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return GetRolesOfUserMSSQL(userId);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return GetRolesOfUserMySQL(userId);
                }
                // Null here signals an unsupported DBSystem, which callers can tell apart from an
                // empty list.
                return null;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// True when any user-role row links the user to a role with exactly this name; an
        /// unsupported DBSystem yields false, indistinguishable from not being in the role.
        /// </summary>
        public bool IsInRole(string userId, string roleName)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return IsInRoleMSSQL(userId, roleName);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return IsInRoleMySQL(userId, roleName);
                }
                return false;
            }
            catch (Exception)
            {

                throw;
            }
        }

        private bool IsInRoleMSSQL(string userId, string roleName)
        {
            // Each call creates and disposes its own context, so no tracked entities or connection
            // are shared between repository calls.
            using (SQLServerEQQueryEntities eqQueryEntities = new SQLServerEQQueryEntities())
            {
                // The role name filter goes through the navigation property, which EF turns into a
                // join in SQL; FirstOrDefault gives null when nothing matches, which becomes
                // false.
                var data = eqQueryEntities.tQQAspNetUserRoles.Include("tQQAspNetRole").Where(s => s.UserId == userId && s.tQQAspNetRole.Name == roleName).FirstOrDefault();
                if (data == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }

        private IList<string> GetRolesOfUserMSSQL(string userId)
        {
            using (SQLServerEQQueryEntities eqQueryEntities = new SQLServerEQQueryEntities()) 
            {
                // Projects each matching user-role row to its role's name inside the query, so
                // only names are loaded, one per row.
                var data = eqQueryEntities.tQQAspNetUserRoles.Include("tQQAspNetRole").Where(s => s.UserId == userId).Select(x => x.tQQAspNetRole.Name).ToList();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    return data;
                }
            }
        }

        private AspNetUser GetUserByNameMSSQL(string name)
        {
            using (SQLServerEQQueryEntities eqQueryEntities = new SQLServerEQQueryEntities())
            {
                // Matches UserName against the given name; AutoMapper builds a new AspNetUser from
                // the row, so the returned object is not tracked by the context disposed on
                // return.
                var data = eqQueryEntities.tQQAspNetUsers.Where(s => s.UserName == name).FirstOrDefault();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    AspNetUser user  = Mapper.Map<AspNetUser>(data);
                    return user;
                }
                
            }
        }

        private AspNetUser GetUserByIdMSSQL(string userId)
        {
            using (SQLServerEQQueryEntities eqQueryEntities = new SQLServerEQQueryEntities())
            {
                // Same lookup on Id; a null from FirstOrDefault becomes an exception, so this path
                // never returns null.
                var data = eqQueryEntities.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    AspNetUser user  = Mapper.Map<AspNetUser>(data);
                    return user;
                }
                
            }
        }

        private bool IsInRoleMySQL(string userId, string roleName) 
        {
            using (MySQLEQQueryEntities eqQueryEntities = new MySQLEQQueryEntities())
            {
                // MySQL counterpart of IsInRoleMSSQL against the MySQL context's lower-case entity
                // sets; a match on user and role name yields true.
                var data = eqQueryEntities.tqqaspnetuserroles.Include("tqqaspnetrole").Where(s => s.UserId == userId && s.tqqaspnetrole.Name == roleName).FirstOrDefault();
                if (data == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }

        private IList<string> GetRolesOfUserMySQL(string userId) 
        {
            using (MySQLEQQueryEntities eqQueryEntities = new MySQLEQQueryEntities())
            {
                // Mirrors GetRolesOfUserMSSQL; the name is read through the tqqaspnetrole
                // navigation, and a user without roles gives an empty list.
                var data = eqQueryEntities.tqqaspnetuserroles.Include("tQQAspNetRole").Where(s => s.UserId == userId).Select(x => x.tqqaspnetrole.Name).ToList();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    return data;
                }
            }
        }

        private AspNetUser GetUserByNameMySQL(string name) 
        {
            using (MySQLEQQueryEntities eqQueryEntities = new MySQLEQQueryEntities())
            {
                // MySQL counterpart of GetUserByNameMSSQL, with the same not-found exception and
                // AutoMapper mapping.
                var data = eqQueryEntities.tqqaspnetusers.Where(s => s.UserName == name).FirstOrDefault();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    AspNetUser user  = Mapper.Map<AspNetUser>(data);
                    return user;
                }
                
            }
        }

        private AspNetUser GetUserByIdMySQL(string userId)
        {
            using (MySQLEQQueryEntities eqQueryEntities = new MySQLEQQueryEntities())
            {
                // MySQL counterpart of GetUserByIdMSSQL; throws when no row has this Id.
                var data = eqQueryEntities.tqqaspnetusers.Where(s => s.Id == userId).FirstOrDefault();
                if (data == null)
                {
                    throw new Exception("User not found");
                }
                else
                {
                    AspNetUser user  = Mapper.Map<AspNetUser>(data);
                    return user;
                }
                
            }
        }
    }
}
