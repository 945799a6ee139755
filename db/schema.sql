-- pHub's database on PostgreSQL: the tables, and one function for each stored procedure that the
-- site calls (the SQL Server stand-in runs a procedure as the function of its name, lower-cased).
-- Dates are yyyyMMdd ints at the procedures' edge; fiscal years start in April (P1) and are
-- named by the year they start in.

-- Stock held in the hub, one row a lot a day, with when it came in and when it is due out.
create table hub_stock (
    day date not null,
    oem text not null,
    cem text not null default '',
    cem_location text not null default '',
    plant text not null,
    part text not null,
    amount float8 not null default 0,
    qty int not null default 0,
    received date,
    due date,
    in_transit boolean not null default false
);

-- Goods moved into (is_in) or out of the hub.
create table hub_move (
    day date not null,
    is_in boolean not null,
    oem text not null,
    plant text not null,
    part text not null,
    amount float8 not null default 0
);

-- The VMI booking (forecast) of a fiscal period, yyyyPP.
create table vmi_booking (
    period int not null,
    oem text not null,
    plant text not null,
    amount float8 not null default 0
);

-- Finished goods: the backlog to deliver and what is available for it, by day.
create table fg_backlog (
    day date not null,
    oem text not null,
    plant text not null,
    part text not null,
    backlog float8 not null default 0,
    available float8 not null default 0
);

create table hubinv_user (
    uid text primary key,
    "userName" text,
    "isActive" boolean not null default false,
    "isAdmin" boolean not null default false,
    domain text,
    "emailAddress" text,
    department text,
    "jobTitle" text,
    fax text,
    tel text,
    "sitesAccess" text not null default '',
    "createdBy" text,
    "creationDate" timestamp not null default now(),
    "lastModifiedBy" text,
    "lastModifyDate" timestamp,
    "terminatedDate" timestamp
);

create table hubinv_log (
    id serial primary key,
    "logTime" timestamp not null default now(),
    uid text,
    action text,
    description text,
    url text,
    "sessId" text
);

-- Every posting of the hub: stock held (INV) and goods moved in (IN) or out (OUT).
create view hub_posting as
    select 'INV' kind, day, oem, cem, cem_location, plant, part, amount, qty from hub_stock
    union all
    select case when is_in then 'IN' else 'OUT' end, day, oem, '', '', plant, part, amount, 0 from hub_move;

-- The day of a yyyyMMdd int; no day for the 0 that aging.asmx sends for a date it can't read.
create function d8(i int) returns date language sql immutable as $$
    select to_date(nullif(i, 0)::text, 'YYYYMMDD')
$$;

create function i8(d date) returns int language sql immutable as $$
    select to_char(d, 'YYYYMMDD')::int
$$;

-- The fiscal period yyyyPP of a day.
create function fiscal_period(d date) returns int language sql immutable as $$
    select extract(year from d - interval '3 months')::int * 100 + (extract(month from d)::int + 8) % 12 + 1
$$;

-- The columns of a report: each one's T, its own days d1..d2, and a1, where its accumulated
-- figure starts. Timelines: 1 FY, 2 Q, 3 P, 6 M (yyyy or yyyyNN keys, a1 = d1); 4 D, the days
-- of the range s..e, and 5 DP, the days of fiscal period s (a1 = the first of those days).
create function hub_cols(timeline int, s int, e int) returns table(t int, d1 date, d2 date, a1 date)
language sql immutable as $$
    select case when per = 1 then k else (k / per) * 100 + k % per + 1 end, d,
           (d + n * interval '1 month' - interval '1 day')::date, d
    from (values (1, 1, 12, 4), (2, 4, 3, 4), (3, 12, 1, 4), (6, 12, 1, 1)) v(tl, per, n, m0),
         generate_series(case when per = 1 then s else (s / 100) * per + s % 100 - 1 end,
                         case when per = 1 then e else (e / 100) * per + e % 100 - 1 end) k,
         lateral (select (make_date(k / per, m0, 1) + (k % per) * n * interval '1 month')::date d) x
    where tl = timeline
    union all
    select i8(day::date), day::date, day::date, r0
    from (select d8(s) r0, d8(e) r1 where timeline = 4
          union all
          select p, (p + interval '1 month' - interval '1 day')::date
          from (select (make_date(s / 100, 4, 1) + (s % 100 - 1) * interval '1 month')::date p) x
          where timeline = 5) r,
         generate_series(r0, r1, interval '1 day') day
$$;

-- The key a view groups by: 1 OEM, 2 plant, 3 OEM-CEM, 4 CEM-OEM, 5 CEM location, 6 CEM.
create function hub_key(k int, oem text, cem text, cem_location text, plant text) returns text
language sql immutable as $$
    select case k when 1 then oem when 2 then plant when 3 then oem || '-' || cem
                  when 4 then cem || '-' || oem when 5 then cem_location else cem end
$$;

-- A report's rows (key, T, tamt): for each column, the postings of one kind by key, either on
-- the last posting day of the column's days (LDP) or summed from a1 to its end (ACL). A column
-- with nothing gives one row with an empty key and 0, so that it still heads the grid.
create function hub_series(kind text, k int, timeline int, s int, e int, acl boolean, by_qty boolean,
                           one_plant text default null)
returns table(key text, t int, tamt float8) language sql stable as $$
    with p as (select * from hub_posting p
               where p.kind = hub_series.kind and (one_plant is null or upper(p.plant) = upper(one_plant)))
    select coalesce(x.key, ''), c.t, coalesce(x.v, 0)
    from hub_cols(timeline, s, e) c
    left join lateral (
        select hub_key(k, p.oem, p.cem, p.cem_location, p.plant) key,
               sum(case when by_qty then p.qty else p.amount end) v
        from p
        where p.day between case when acl then c.a1 else c.d1 end and c.d2
          and (acl or p.day = (select max(day) from p where day between c.d1 and c.d2))
        group by 1) x on true
    order by 2, 1
$$;

-- The last posting day of one kind within the time that t names on a timeline, and the figure
-- posted on it; 0 and 0 when there is none.
create function hub_last_day(kind text, timeline int, t int, by_qty boolean)
returns table(lastdate int, amount float8) language sql stable as $$
    select coalesce(i8(m.d), 0), coalesce(sum(case when by_qty then p.qty else p.amount end), 0)
    from hub_cols(timeline, t, t) c
    cross join lateral (select max(day) d from hub_posting
                        where hub_posting.kind = hub_last_day.kind and day between c.d1 and c.d2) m
    left join hub_posting p on p.kind = hub_last_day.kind and p.day = m.d
    group by m.d
$$;

create function sp_hubinv_queryldp_oem(timeline int, start int, "end" int)
returns table("OEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 1, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_plant(timeline int, start int, "end" int)
returns table("Plant" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 2, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_oemcem(timeline int, start int, "end" int)
returns table("OEM_CEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 3, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_cemoem(timeline int, start int, "end" int)
returns table("CEM_OEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 4, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_cemloc(timeline int, start int, "end" int)
returns table("CEM_Location" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 5, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_cem(timeline int, start int, "end" int)
returns table("CEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 6, timeline, start, "end", false, false) $$;
create function sp_hubinv_queryldp_qty_oem(timeline int, start int, "end" int)
returns table("OEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 1, timeline, start, "end", false, true) $$;
create function sp_hubinv_queryldp_qty_plant(timeline int, start int, "end" int)
returns table("Plant" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 2, timeline, start, "end", false, true) $$;
create function sp_hubinv_queryldp_qty_oemcem(timeline int, start int, "end" int)
returns table("OEM_CEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 3, timeline, start, "end", false, true) $$;
create function sp_hubinv_queryldp_qty_cemoem(timeline int, start int, "end" int)
returns table("CEM_OEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 4, timeline, start, "end", false, true) $$;
create function sp_hubinv_queryldp_qty_cemloc(timeline int, start int, "end" int)
returns table("CEM_Location" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 5, timeline, start, "end", false, true) $$;
create function sp_hubinv_queryldp_qty_cem(timeline int, start int, "end" int)
returns table("CEM" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', 6, timeline, start, "end", false, true) $$;

-- By OEM, or by plant when isOEM is false; the key column is named for both. Key names are
-- plain words, since nRPT.getGridViewTable puts them into DataTable expressions.
create function sp_hubinv_queryldp2(timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('INV', case when isoem then 1 else 2 end, timeline, start, "end", false, false) $$;
create function sp_hubin_queryldp2(timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('IN', case when isoem then 1 else 2 end, timeline, start, "end", false, false) $$;
create function sp_hubin_queryacl2(timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('IN', case when isoem then 1 else 2 end, timeline, start, "end", true, false) $$;
create function sp_hubin_queryacl2plant(plant text, timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('IN', case when isoem then 1 else 2 end, timeline, start, "end", true, false, plant) $$;
create function sp_hubout_queryldp2(timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('OUT', case when isoem then 1 else 2 end, timeline, start, "end", false, false) $$;
create function sp_hubout_queryacl2(timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('OUT', case when isoem then 1 else 2 end, timeline, start, "end", true, false) $$;
create function sp_hubout_queryacl2plant(plant text, timeline int, start int, "end" int, isoem boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('OUT', case when isoem then 1 else 2 end, timeline, start, "end", true, false, plant) $$;
create function sp_hubout_queryfy2(start int, "end" int, isoem boolean, acl boolean)
returns table("Name" text, "T" int, tamt float8) language sql stable as $$
    select * from hub_series('OUT', case when isoem then 1 else 2 end, 1, start, "end", acl, false) $$;

create function sp_getperioddate() returns table(period int) language sql stable as $$
    select fiscal_period(current_date) $$;

create function sp_hubio_lastpdayamt(isinventory boolean, inputtime int, bytimeline int)
returns table(lastdate int, amount float8) language sql stable as $$
    select * from hub_last_day(case when isinventory then 'INV' else 'OUT' end, bytimeline, inputtime, false) $$;
create function sp_hubio_lastpdayqty(inputtime int, bytimeline int)
returns table(lastdate int, qty float8) language sql stable as $$
    select * from hub_last_day('INV', bytimeline, inputtime, true) $$;
create function sp_hubin_lastpdayamt(inputtime int, bytimeline int)
returns table(lastdate int, amount float8) language sql stable as $$
    select * from hub_last_day('IN', bytimeline, inputtime, false) $$;

-- A figure in units of u (1 or 1000), rounded half away from zero.
create function per_unit(x float8, u numeric) returns float8 language sql immutable as $$
    select round(x::numeric / u)::float8 $$;

-- Age of stock on a day in weeks' buckets (days 0-13, 14-27, 28-41, 42-55, 56-83, 84 on), and
-- weeks to its due day (29 days or more, 22-28, 15-21, 8-14, 0-7; overdue 1-14, 15-28, 29 on).
create function age_bucket(d date, received date) returns int language sql immutable as $$
    select case when d - received >= 84 then 12 when d - received >= 56 then 8 when d - received >= 42 then 6
                when d - received >= 28 then 4 when d - received >= 14 then 2 else 0 end $$;

-- The summary of one day: each OEM and plant, then the total row; in thousands when isK.
-- Hub in and out are period to date, FG and stock are those of the day.
create function sp_hubsummary(idate int, isk boolean default false)
returns table(oem text, plant text, fcst int, "inAmt" int, "outAmt" int, delta int, fg_total int,
              fg_available int, fg_bal int, over12weeks int, over8weeks int, over6weeks int, over4weeks int,
              over2weeks int, lessthen2weeks int, intransit int, total int)
language sql stable as $$
    with d as (select d8(idate) as day, fiscal_period(d8(idate)) period, case when isk then 1000.0 else 1 end u),
    f as (select x.* from d, hub_cols(3, d.period, d.period) c,
          lateral (select oem, plant, amount fc, 0 ia, 0 oa, 0 fb, 0 fa, 0 a12, 0 a8, 0 a6, 0 a4, 0 a2, 0 a0, 0 tr
                   from vmi_booking where period = d.period
                   union all
                   select oem, plant, 0, case when is_in then amount else 0 end,
                          case when is_in then 0 else amount end, 0, 0, 0, 0, 0, 0, 0, 0, 0
                   from hub_move where day between c.d1 and d.day
                   union all
                   select oem, plant, 0, 0, 0, backlog, available, 0, 0, 0, 0, 0, 0, 0
                   from fg_backlog where day = d.day
                   union all
                   select oem, plant, 0, 0, 0, 0, 0,
                          case when b = 12 then amount else 0 end, case when b = 8 then amount else 0 end,
                          case when b = 6 then amount else 0 end, case when b = 4 then amount else 0 end,
                          case when b = 2 then amount else 0 end, case when b = 0 then amount else 0 end,
                          case when in_transit then amount else 0 end
                   from hub_stock, lateral (select case when in_transit then -1 else age_bucket(day, received) end b) a
                   where day = d.day) x),
    g as (select grouping(oem) tot, coalesce(oem, 'Total') oem, coalesce(plant, '') plant,
                 coalesce(sum(fc), 0) fc, coalesce(sum(ia), 0) ia, coalesce(sum(oa), 0) oa,
                 coalesce(sum(fb), 0) fb, coalesce(sum(fa), 0) fa, coalesce(sum(a12), 0) a12,
                 coalesce(sum(a8), 0) a8, coalesce(sum(a6), 0) a6, coalesce(sum(a4), 0) a4,
                 coalesce(sum(a2), 0) a2, coalesce(sum(a0), 0) a0, coalesce(sum(tr), 0) tr
          from f group by grouping sets ((oem, plant), ()))
    select oem, plant, per_unit(fc, u)::int, per_unit(ia, u)::int, per_unit(oa, u)::int, per_unit(ia - oa, u)::int,
           per_unit(fb, u)::int, per_unit(fa, u)::int, per_unit(fb - fa, u)::int, per_unit(a12, u)::int,
           per_unit(a8, u)::int, per_unit(a6, u)::int, per_unit(a4, u)::int, per_unit(a2, u)::int, per_unit(a0, u)::int,
           per_unit(tr, u)::int, per_unit(a12 + a8 + a6 + a4 + a2 + a0 + tr, u)::int
    from g, d
    order by tot, oem, plant
$$;

-- The drill-downs of a summary figure: an empty oem or plant stands for all of them.
create function hub_moved_parts(is_in boolean, idate int, oem text, plant text)
returns table(oem text, plant text, part text, total float8) language sql stable as $$
    select m.oem, m.plant, m.part, sum(m.amount) from hub_move m, hub_cols(3, fiscal_period(d8(idate)), fiscal_period(d8(idate))) c
    where m.is_in = $1 and m.day between c.d1 and d8(idate) and $3 in ('', m.oem) and $4 in ('', m.plant)
    group by 1, 2, 3 order by 1, 2, 3 $$;
create function sp_hubsummary_gethubin(idate int, oem text, plant text)
returns table(oem text, plant text, part text, total float8) language sql stable as $$
    select * from hub_moved_parts(true, idate, oem, plant) $$;
create function sp_hubsummary_gethubout(idate int, oem text, plant text)
returns table(oem text, plant text, part text, total float8) language sql stable as $$
    select * from hub_moved_parts(false, idate, oem, plant) $$;
create function sp_hubsummary_getfgdetail(idate int, oem text, plant text)
returns table(oem text, plant text, part text, available float8, backlog float8) language sql stable as $$
    select f.oem, f.plant, f.part, sum(f.available), sum(f.backlog) from fg_backlog f
    where f.day = d8(idate) and $2 in ('', f.oem) and $3 in ('', f.plant)
    group by 1, 2, 3 order by 1, 2, 3 $$;

-- Aging of the day's stock by OEM, or by plant when plantgroup.
create function sp_hubinv_agingget(idate int, plantgroup boolean)
returns table(oem text, plant text, over12weeks float8, over8weeks float8, over6weeks float8, over4weeks float8,
              over2weeks float8, lessthan2weeks float8, intransit float8, grandtotal float8)
language sql stable as $$
    select case when plantgroup then '' else s.oem end, case when plantgroup then s.plant else '' end,
           sum(case when b = 12 then amount else 0 end), sum(case when b = 8 then amount else 0 end),
           sum(case when b = 6 then amount else 0 end), sum(case when b = 4 then amount else 0 end),
           sum(case when b = 2 then amount else 0 end), sum(case when b = 0 then amount else 0 end),
           sum(case when in_transit then amount else 0 end), sum(amount)
    from hub_stock s, lateral (select case when in_transit then -1 else age_bucket(day, received) end b) a
    where s.day = d8(idate)
    group by 1, 2 order by 1, 2 $$;
create function sp_hubinv_aginggetk(idate int, plantgroup boolean)
returns table(oem text, plant text, over12weeks float8, over8weeks float8, over6weeks float8, over4weeks float8,
              over2weeks float8, lessthan2weeks float8, intransit float8, grandtotal float8)
language sql stable as $$
    select oem, plant, per_unit(a12, 1000), per_unit(a8, 1000), per_unit(a6, 1000), per_unit(a4, 1000), per_unit(a2, 1000),
           per_unit(a0, 1000), per_unit(tr, 1000), per_unit(gt, 1000)
    from sp_hubinv_agingget(idate, plantgroup) a(oem, plant, a12, a8, a6, a4, a2, a0, tr, gt) $$;

-- Parts of an aging bucket: aged oversitstart to oversitend days; a negative start is in transit.
create function sp_hubinv_aging_detail(idate int, oem text, plant text, oversitstart int, oversitend int)
returns table(oem text, plant text, part text, amount float8) language sql stable as $$
    select s.oem, s.plant, s.part, sum(s.amount) from hub_stock s
    where s.day = d8(idate) and $2 in ('', s.oem) and $3 in ('', s.plant)
      and case when oversitstart < 0 then s.in_transit
               else not s.in_transit and s.day - s.received between oversitstart and oversitend end
    group by 1, 2, 3 order by 1, 2, 3 $$;

-- The day's stock by days to its due day, by OEM or by plant; in thousands unless unit is 1.
create function sp_hubinv_stockoversit(idate int, unit int, plantgroup boolean)
returns table(oem text, plant text, grandtotal float8, over4weekstodue float8, "3to4weeks" float8,
              "2to3weeks" float8, "1to2weeks" float8, "0to1week" float8, overdue0to2weeks float8,
              overdue2to4weeks float8, overdue4weeks float8)
language sql stable as $$
    select case when plantgroup then '' else s.oem end, case when plantgroup then s.plant else '' end,
           per_unit(sum(amount), u), per_unit(sum(case when dd >= 29 then amount else 0 end), u),
           per_unit(sum(case when dd between 22 and 28 then amount else 0 end), u),
           per_unit(sum(case when dd between 15 and 21 then amount else 0 end), u),
           per_unit(sum(case when dd between 8 and 14 then amount else 0 end), u),
           per_unit(sum(case when dd between 0 and 7 then amount else 0 end), u),
           per_unit(sum(case when dd between -14 and -1 then amount else 0 end), u),
           per_unit(sum(case when dd between -28 and -15 then amount else 0 end), u),
           per_unit(sum(case when dd <= -29 then amount else 0 end), u)
    from hub_stock s, lateral (select s.due - s.day dd, case when unit = 1 then 1.0 else 1000.0 end u) x
    where s.day = d8(idate)
    group by 1, 2, u order by 1, 2 $$;

-- Parts due in startday to endday days (negative: overdue).
create function sp_hubinv_stockoversit_detail(idate int, startday int, endday int, oem text, plant text)
returns table(oem text, plant text, part text, amount float8) language sql stable as $$
    select s.oem, s.plant, s.part, sum(s.amount) from hub_stock s
    where s.day = d8(idate) and $4 in ('', s.oem) and $5 in ('', s.plant) and s.due - s.day between startday and endday
    group by 1, 2, 3 order by 1, 2, 3 $$;

-- A report key's stock on a day, by part, or by CEM (views 1 and 2), OEM (6) or location.
create function sp_hubinv_query_partdetail(date int, oem text, isoem int, isqty boolean)
returns table(part text, amount float8) language sql stable as $$
    select s.part, sum(case when isqty then s.qty else s.amount end) from hub_stock s
    where s.day = d8(date) and hub_key(isoem, s.oem, s.cem, s.cem_location, s.plant) = $2
    group by 1 order by 1 $$;
create function sp_hubinv_query_cemdetail(date int, oem text, isoem int, isqty boolean)
returns table(name text, amount float8) language sql stable as $$
    select case when isoem <= 2 then s.cem when isoem = 6 then s.oem else s.cem_location end,
           sum(case when isqty then s.qty else s.amount end) from hub_stock s
    where s.day = d8(date) and hub_key(isoem, s.oem, s.cem, s.cem_location, s.plant) = $2
    group by 1 order by 1 $$;

create function sp_hubinv_getuser(uid text) returns setof hubinv_user language sql stable as $$
    select * from hubinv_user where lower(uid) = lower($1) $$;

create function sp_hubinv_adduser(uid text, username text, isactive boolean, isadmin boolean, domain text,
                                  emailaddress text, department text, jobtitle text, fax text, tel text,
                                  sitesaccess text default '', createdby text default '')
returns void language sql as $$
    insert into hubinv_user (uid, "userName", "isActive", "isAdmin", domain, "emailAddress", department,
                             "jobTitle", fax, tel, "sitesAccess", "createdBy")
    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, coalesce($11, ''), $12) $$;

create function sp_hubinv_updateuser(uid text, username text, isactive boolean, isadmin boolean, domain text,
                                     emailaddress text, department text, jobtitle text, fax text, tel text,
                                     sitesaccess text default '', lastmodifiedby text default '')
returns void language sql as $$
    update hubinv_user set "userName" = $2, "isActive" = $3, "isAdmin" = $4, domain = $5, "emailAddress" = $6,
           department = $7, "jobTitle" = $8, fax = $9, tel = $10, "sitesAccess" = coalesce($11, ''),
           "lastModifiedBy" = $12, "lastModifyDate" = now(), "terminatedDate" = null
    where lower(hubinv_user.uid) = lower($1) $$;

create function sp_hubinv_updateterminateduser(uid text, domain text) returns void language sql as $$
    update hubinv_user set "isActive" = false, "terminatedDate" = now()
    where lower(hubinv_user.uid) = lower($1) and "terminatedDate" is null $$;

create function sp_hubinv_logging2(uid text, action text, description text, url text, sessid text)
returns void language sql as $$
    insert into hubinv_log (uid, action, description, url, "sessId") values ($1, $2, $3, $4, $5) $$;

-- Log rows of the days startdate to enddate (M/d/yyyy): all (type 0), a user's (1) or an action's (2).
create function sp_hubinv_getlog(type int, key text, startdate text, enddate text)
returns table("Time" timestamp, "User ID" text, "Name" text, "Action" text, "Description" text, "URL" text)
language sql stable as $$
    select l."logTime", l.uid, u."userName", l.action, l.description, l.url
    from hubinv_log l left join hubinv_user u on lower(u.uid) = lower(l.uid)
    where l."logTime" >= to_date(startdate, 'MM/DD/YYYY') and l."logTime" < to_date(enddate, 'MM/DD/YYYY') + 1
      and case type when 1 then lower(l.uid) = lower(key) when 2 then l.action = key else true end
    order by l."logTime" desc $$;

-- The log's days (isdatelist false: iDate, dDate and the day's row count) or its days and users
-- (isdatelist true: iDate, uid and userName).
create function sp_hubinv_getlogbydate(isdatelist boolean, startdate text, enddate text)
returns table("iDate" int, uid text, "userName" text, "dDate" timestamp, nol int)
language sql stable as $$
    select i8(l."logTime"::date), l.uid, coalesce(max(u."userName"), l.uid), null::timestamp, null::int
    from hubinv_log l left join hubinv_user u on lower(u.uid) = lower(l.uid)
    where isdatelist and l."logTime" >= to_date(startdate, 'MM/DD/YYYY')
      and l."logTime" < to_date(enddate, 'MM/DD/YYYY') + 1
    group by 1, l.uid
    union all
    select i8(l."logTime"::date), null, null, l."logTime"::date, count(*)::int
    from hubinv_log l
    where not isdatelist and l."logTime" >= to_date(startdate, 'MM/DD/YYYY')
      and l."logTime" < to_date(enddate, 'MM/DD/YYYY') + 1
    group by 1, 4
    order by 1 desc, 2 $$;
