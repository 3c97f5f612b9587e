-- The News table of db_ElvevanEntities (Model.News): users, collections, messages and content in one table.
CREATE TABLE IF NOT EXISTS "News" (
    "NewsID" serial PRIMARY KEY,
    "Sys_CoID" int4,
    "NewsState" int4,
    "TypeID" int4,
    "IsTop" int4,
    "NewsTitle" text,
    "NewsTags" text,
    "NewsAuthor" text,
    "NewsAccess" text,
    "NewsContent" text,
    "Image" text,
    "Address" text,
    "Name" text,
    "NewsAddTime" timestamp
);
