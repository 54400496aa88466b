-- The program's database (DAO/ except WriteStories and WriteChapter), then the website's
-- database (DAO/WriteStories, DAO/WriteChapter). Safe to run again on databases that exist.

CREATE DATABASE IF NOT EXISTS apptruyen_wpf CHARACTER SET utf8mb4;
USE apptruyen_wpf;

CREATE TABLE IF NOT EXISTS account (
    id INT AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(100) NOT NULL UNIQUE,
    password VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS stories (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255) NOT NULL,
    chapters INT NOT NULL DEFAULT 0,
    wordcount INT NOT NULL DEFAULT 0,
    height INT NOT NULL DEFAULT 0,
    font_size INT NOT NULL DEFAULT 20,
    update_at DATETIME
);

CREATE TABLE IF NOT EXISTS chapters (
    id INT AUTO_INCREMENT PRIMARY KEY,
    story_id INT NOT NULL,
    numchap INT NOT NULL,
    name VARCHAR(500),
    content LONGTEXT,
    preview LONGTEXT,
    wordcount INT NOT NULL DEFAULT 0,
    height DOUBLE NOT NULL DEFAULT 0,
    updated_at DATETIME
);

CREATE TABLE IF NOT EXISTS chapter_detail (
    id INT AUTO_INCREMENT PRIMARY KEY,
    numchap INT,
    content LONGTEXT,
    chapter_id INT NOT NULL,
    story_id INT NOT NULL,
    created_at DATETIME
);

CREATE TABLE IF NOT EXISTS c_update (
    id INT AUTO_INCREMENT PRIMARY KEY,
    version VARCHAR(50),
    messs TEXT
);

CREATE DATABASE IF NOT EXISTS apptruyen CHARACTER SET utf8mb4;
USE apptruyen;

CREATE TABLE IF NOT EXISTS stories (
    id INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255) NOT NULL,
    chapter INT NOT NULL DEFAULT 0,
    wordcount INT NOT NULL DEFAULT 0,
    created_at DATETIME,
    updated_at DATETIME
);

CREATE TABLE IF NOT EXISTS chapters (
    id INT AUTO_INCREMENT PRIMARY KEY,
    story_id INT NOT NULL,
    numchap INT NOT NULL,
    name VARCHAR(500),
    content LONGTEXT,
    wordcount INT NOT NULL DEFAULT 0,
    created_at DATETIME,
    updated_at DATETIME
);
